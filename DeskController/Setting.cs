/*
 * Keeps the program's settings in public fields that the constructor fills with defaults, Load
 * overwrites from a per-user file and Save writes back. The file holds one tab-separated name and
 * value line per setting. Only the password is encrypted, with a key and IV derived from a fixed
 * passphrase salted with the Windows ProductID, so the stored value decrypts only where that
 * ProductID matches. Load and Save swallow errors, which leaves the current field values in place.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace DeskController
{
    /// <summary>
    /// 설정관련 모듈
    /// </summary>
    class Setting
    {
        /// <summary>
        /// Full path of the settings file, fixed in the constructor and used by both Save and Load.
        /// </summary>
        String path;
        public bool EnableLan;
        public bool EnableInternet;
        public bool EnableBluetooth;
        public bool LogOnly;
        public int LanPort;
        public int NetPort;
        public String Password;
        public int AudioCapDevice;

        public int VideoEncoder;
        public int AudioEncoder;

        public int TabIndex;

        /// <summary>
        /// 설정 모듈 생성자
        /// </summary>
        public Setting()
        {
            path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            path += Path.DirectorySeparatorChar + "RENVIZA Software";
            // Creating the folder here, which does nothing if it already exists, lets Save open
            // the file without a missing-directory error.
            Directory.CreateDirectory(path); //폴더생성

            path += Path.DirectorySeparatorChar + "DeskControll.dat";

            // These defaults stay in effect for any setting Load cannot read, including every
            // setting when the file is absent.
            EnableLan = true;
            EnableInternet = false;
            EnableBluetooth = false;
            LogOnly = false;
            LanPort = 2858;
            NetPort = 2860;
            Password = "";
            AudioCapDevice = 0;
            VideoEncoder = 0;
            AudioEncoder = 0;

            TabIndex = 0;
        }

        private void GenerateKeyFromPassword(int keySize, out byte[] key, int blockSize, out byte[] iv)
        {
            // The 64-bit registry view is requested explicitly, so the value comes from the 64-bit
            // view whatever the process bitness.
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
            String productId = (string)regKey.GetValue("ProductID");
            regKey.Close();

            // The machine's ProductID is the salt, which ties the derived key and IV to this
            // Windows installation.
            byte[] salt = Encoding.UTF8.GetBytes(productId);
            System.Security.Cryptography.Rfc2898DeriveBytes rfc2898 = new System.Security.Cryptography.Rfc2898DeriveBytes("YOUR_SETTINGS_PASSPHRASE", salt);
            rfc2898.IterationCount = 1000;
            // With the RijndaelManaged defaults of a 256-bit key and a 128-bit block, this takes
            // 32 bytes for the key and then the next 16 bytes of the same PBKDF2 stream for the
            // IV. Both are therefore fixed for a given ProductID.
            key = rfc2898.GetBytes(keySize / 8);
            iv = rfc2898.GetBytes(blockSize / 8);
        }

        private string EncryptString(string source)
        {
            System.Security.Cryptography.RijndaelManaged provider = new System.Security.Cryptography.RijndaelManaged();

            byte[] key, iv;
            // Key and IV are rebuilt on each call from the same inputs, so DecryptString
            // reproduces exactly what EncryptString used.
            GenerateKeyFromPassword(provider.KeySize, out key, provider.BlockSize, out iv);

            provider.Key = key;
            provider.IV = iv;

            byte[] ret = Encoding.UTF8.GetBytes(source);

            System.Security.Cryptography.ICryptoTransform encryptor = provider.CreateEncryptor();
            // The default mode is CBC with PKCS7 padding, so a 5-byte password pads to one 16-byte
            // block, which Base64 turns into 24 characters.
            byte[] enc = encryptor.TransformFinalBlock(ret, 0, ret.Length);
            encryptor.Dispose();

            return Convert.ToBase64String(enc);
        }

        private string DecryptString(string sourceString)
        {
            System.Security.Cryptography.RijndaelManaged provider = new System.Security.Cryptography.RijndaelManaged();

            byte[] key, iv;
            GenerateKeyFromPassword(provider.KeySize, out key, provider.BlockSize, out iv);

            provider.Key = key;
            provider.IV = iv;

            // A value that is not valid Base64, or that was encrypted under another ProductID,
            // throws here or in TransformFinalBlock; Load catches this and keeps the previous
            // Password.
            byte[] ret = Convert.FromBase64String(sourceString);

            System.Security.Cryptography.ICryptoTransform encryptor = provider.CreateDecryptor();
            byte[] dec = encryptor.TransformFinalBlock(ret, 0, ret.Length);
            encryptor.Dispose();

            return Encoding.UTF8.GetString(dec);
        }

        /// <summary>
        /// 현재 설정값을 저장한다.
        /// </summary>
        public void Save()
        {
            FileStream fs = null;
            try
            {
                // FileMode.Create truncates any existing file, so afterward the file holds only
                // what this call writes.
                fs = new FileStream(path, FileMode.Create);
                StreamWriter sw = new StreamWriter(fs);
                // Bool fields are written by ToString as True or False, which Boolean.Parse in
                // Load accepts.
                sw.WriteLine("tabindex" + "\t" + TabIndex.ToString());
                sw.WriteLine("uselan" + "\t" + EnableLan.ToString());
                sw.WriteLine("usenet" + "\t" + EnableInternet.ToString());
                sw.WriteLine("usebt" + "\t" + EnableBluetooth.ToString());
                sw.WriteLine("logonly" + "\t" + LogOnly.ToString());
                sw.WriteLine("lanport" + "\t" + LanPort.ToString());
                sw.WriteLine("netport" + "\t" + NetPort.ToString());
                sw.WriteLine("password" + "\t" + EncryptString(Password));
                sw.WriteLine("audiocapture" + "\t" + AudioCapDevice.ToString());
                sw.WriteLine("videoencoder" + "\t" + VideoEncoder.ToString());
                sw.WriteLine("audioencoder" + "\t" + AudioEncoder.ToString());
                // The StreamWriter buffers its text, and closing the FileStream in finally does
                // not empty that buffer, so this flush is what puts the lines on disk.
                sw.Flush();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Any exception above is swallowed, so a failure partway through can leave the
                // file with only some of the lines.
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// 설정값들을 읽어온다.
        /// </summary>
        public void Load()
        {
            FileStream fs = null;
            try
            {
                // FileMode.Open throws if the file does not exist; the outer catch then leaves
                // every field at its current value.
                fs = new FileStream(path, FileMode.Open);
                StreamReader sr = new StreamReader(fs);
                String line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Each line is parsed inside its own try, so a bad line is skipped and the
                    // remaining lines still load.
                    try
                    {
                        // A line without a tab yields one element, so temps[1] throws and that
                        // line is skipped. Names not listed below are ignored, and a name that
                        // appears twice keeps its last value.
                        String[] temps = line.Split('\t');
                        switch (temps[0])
                        {
                            case "tabindex":
                                TabIndex = Int32.Parse(temps[1]);
                                break;
                            case "uselan":
                                EnableLan = Boolean.Parse(temps[1]);
                                break;
                            case "usenet":
                                EnableInternet = Boolean.Parse(temps[1]);
                                break;
                            case "usebt":
                                EnableBluetooth = Boolean.Parse(temps[1]);
                                break;
                            case "logonly":
                                LogOnly = Boolean.Parse(temps[1]);
                                break;
                            case "lanport":
                                LanPort = Int32.Parse(temps[1]);
                                break;
                            case "netport":
                                NetPort = Int32.Parse(temps[1]);
                                break;
                            case "password":
                                Password = DecryptString(temps[1]);
                                break;
                            case "audiocapture":
                                AudioCapDevice = Int32.Parse(temps[1]);
                                break;
                            case "videoencoder":
                                VideoEncoder = Int32.Parse(temps[1]);
                                break;
                            case "audioencoder":
                                AudioEncoder = Int32.Parse(temps[1]);
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }
    }

    public enum CNErrorCode
    {
        NoErr,
        NotDeskController,
        NeedUpdate
    };
    public delegate void ControllerNetworkMessage(NetworkType ntype, String message);
}
