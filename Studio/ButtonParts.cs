namespace Studio
{
    public class ButtonParts : PartsOnForm
    {
        public ButtonParts()
        {
            type = PartsType.Button;
        }
    }
}
