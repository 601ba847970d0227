using System;
using System.IO;
using Calleno.MMICommon.Tools;
using System.Security.Cryptography;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Triple DES helpers using the provider's default mode and padding. The same key and IV must
    /// be used to decrypt what was encrypted.
    /// </summary>
    public class TripleDES
    {
        public struct TripleDESKey
        {
            public byte[] byteKEY;
            public byte[] byteIV;
        };

        public static byte[] EncryptStringToBytes(string szContents, TripleDESKey Key)
        {
            return EncryptStringToBytes(szContents, Key.byteKEY, Key.byteIV);
        }

        public static string DecryptBytesToString(byte[] srcByte, TripleDESKey Key)
        {
            return DecryptStringToBytes(srcByte, Key.byteKEY, Key.byteIV);
        }

        public static void EncryptFile(string srcFileName, string dstFileName, TripleDESKey Key)
        {
            EncryptFile(srcFileName, dstFileName, Key.byteKEY, Key.byteIV);
        }

        public static bool DecryptFile(string srcFileName, string dstFileName, TripleDESKey Key)
        {
            return DecryptFile(srcFileName, dstFileName, Key.byteKEY, Key.byteIV);
        }

        /// <summary>
        /// An empty string returns null, not an empty array, so callers must handle null. A null
        /// string throws NullReferenceException.
        /// </summary>
        static private byte[] EncryptStringToBytes(string szContents, byte[] TripleDESKey, byte[] TripleDESIV)
        {
            //   Check   arguments.   
            byte[] encrypted = null;
            if (szContents.Length > 0)
            {
                try
                {
                    // Create an TripleDESCryptoServiceProvider object
                    // with the specified key and IV.
                    using (TripleDESCryptoServiceProvider tdsp = new TripleDESCryptoServiceProvider())
                    {
                        tdsp.Key = TripleDESKey;
                        tdsp.IV = TripleDESIV;

                        // Create an encryptor to perform the stream transform.
                        ICryptoTransform ictEncryptor = tdsp.CreateEncryptor(tdsp.Key, tdsp.IV);

                        // Create the streams used for encryption.
                        using (MemoryStream msEncrypt = new MemoryStream())
                        {
                            // Disposing the StreamWriter flushes and closes the CryptoStream,
                            // which writes the final padded block. That is why ToArray is read
                            // only after the writer's using block ends.
                            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, ictEncryptor, CryptoStreamMode.Write))
                            {
                                using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                                {
                                    //Write all data to the stream.
                                    swEncrypt.Write(szContents);
                                }
                                encrypted = msEncrypt.ToArray();
                            }
                        }

                        ictEncryptor.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // Rethrowing as a plain Exception keeps only the message. The original type
                    // and stack trace are lost.
                    throw new Exception(ex.Message);
                }
            }
            // Return   the   encrypted   bytes   from   the   memory   stream.   
            return encrypted;
        }

        /// <summary>
        /// Despite its name, this decrypts bytes into a string, using the StreamWriter default
        /// encoding, UTF-8. A wrong key or corrupt data surfaces as an Exception carrying only the
        /// message.
        /// </summary>
        static private string DecryptStringToBytes(byte[] srcByte, byte[] TripleDESKey, byte[] TripleDESIV)
        {
            // Declare the string used to hold 
            // the decrypted text.
            string decrypted = "";

            // Create an TripleDESCryptoServiceProvider object
            // with the specified key and IV.
            try
            {
                // Create a new TripleDESCryptoServiceProvider.   
                using (TripleDESCryptoServiceProvider tdsp = new TripleDESCryptoServiceProvider())
                {
                    tdsp.Key = TripleDESKey;
                    tdsp.IV = TripleDESIV;

                    // Create a decrytor to perform the stream transform.
                    ICryptoTransform ictDecryptor = tdsp.CreateDecryptor(tdsp.Key, tdsp.IV);

                    // Create the streams used for decryption.
                    using (MemoryStream msDecrypt = new MemoryStream(srcByte))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, ictDecryptor, CryptoStreamMode.Read))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            decrypted = new StreamReader(csDecrypt).ReadToEnd();
                        }
                    }

                    ictDecryptor.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return decrypted;
        }

        /// <summary>
        /// Reads the whole source file into memory before encrypting. The destination is created or
        /// truncated first, so a failure can leave a partial or empty file behind.
        /// </summary>
        static private void EncryptFile(string srcFileName, string dstFileName, byte[] TripleDESKey, byte[] TripleDESIV)
        {
            try
            {
                FileStream fsEncrypted = new FileStream(dstFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);

                using (FileStream fsInput = new FileStream(srcFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    byte[] bInput = new byte[fsInput.Length];
                    fsInput.Read(bInput, 0, bInput.Length);

                    using (TripleDESCryptoServiceProvider tdsp = new TripleDESCryptoServiceProvider())
                    {
                        tdsp.Key = TripleDESKey;
                        tdsp.IV = TripleDESIV;

                        // Create an encryptor to perform the stream transform.
                        ICryptoTransform ictEncryptor = tdsp.CreateEncryptor(tdsp.Key, tdsp.IV);

                        // Create a CryptoStream using the FileStream 
                        // and the passed key and initialization vector (IV).
                        using (CryptoStream csEncrypt = new CryptoStream(fsEncrypted, ictEncryptor, CryptoStreamMode.Write))
                        {
                            // Closing the CryptoStream writes the padding and also closes
                            // fsEncrypted, so the later Close has no further effect.
                            csEncrypt.Write(bInput, 0, bInput.Length);
                        }

                        ictEncryptor.Dispose();
                    }
                }

                fsEncrypted.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns false if the source is missing or decryption fails. Any existing destination is
        /// deleted first, so on failure the old file is gone. Output is written byte for byte.
        /// </summary>
        static private bool DecryptFile(string srcFileName, string dstFileName, byte[] TripleDESKey, byte[] TripleDESIV)
        {
            if (!File.Exists(srcFileName))
            {
                return false;
            }
            else
            {
                Disk.File.CheckAndRemove(dstFileName);
            }

            try
            {
                using (FileStream fsEncrypted = new FileStream(srcFileName, FileMode.Open, FileAccess.Read))
                {
                    using (TripleDESCryptoServiceProvider tdsp = new TripleDESCryptoServiceProvider())
                    {
                        tdsp.Key = TripleDESKey;
                        tdsp.IV = TripleDESIV;

                        // Create a decrytor to perform the stream transform.
                        ICryptoTransform ictDecryptor = tdsp.CreateDecryptor(tdsp.Key, tdsp.IV);

                        // Create a CryptoStream using the FileStream 
                        // and the passed key and initialization vector (IV).
                        using (CryptoStream csDecrypt = new CryptoStream(fsEncrypted, ictDecryptor, CryptoStreamMode.Read))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and write them to the destination file.
                            FileStream of = new FileStream(dstFileName, FileMode.Create);
                            csDecrypt.CopyTo(of);
                            of.Close();
                        }

                        ictDecryptor.Dispose();
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
