/* Stand-in for the Windows input calls of user32.dll: there is no Windows desktop to send
   input to, so each call is printed to standard output instead. */
#include <stdio.h>
#include <stdint.h>

void keybd_event(uint8_t vk, uint8_t scan, uint32_t flags, uintptr_t extra)
{
    printf("keybd_event vk=0x%02x flags=0x%x\n", vk, flags);
    fflush(stdout);
}

void mouse_event(uint32_t flags, int32_t dx, int32_t dy, uint32_t data, uintptr_t extra)
{
    printf("mouse_event flags=0x%x\n", flags);
    fflush(stdout);
}
