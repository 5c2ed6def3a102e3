/*
 * Encrypts UTF-8 text with DES in CBC mode and returns Base64, and reverses that, using the key
 * bytes as both the key and the IV. DESEncrypt and DESDecrypt take the key as UTF-8 bytes and use
 * the class's default Key when none is passed; Encode and Decode take it as ASCII bytes and
 * dispose their provider. DES needs an 8-byte key and IV, so the key string must encode to exactly
 * 8 bytes or the cipher setup throws. For a plain-ASCII key, output from either encrypt method
 * decrypts with either decrypt method, since both pairs use CBC and the default padding.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace InfraredDistanceToolkit
{
    public class clsDESHelper
    {
        public static string DESEncrypt(string encryptString)
        {
            return clsDESHelper.DESEncrypt(encryptString, clsDESHelper.Key);
        }

        public static string DESEncrypt(string encryptString, string sKey)
        {
            try
            {
                byte[] keyIV = Encoding.UTF8.GetBytes(sKey);
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                dCSP.Mode = CipherMode.CBC;
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream,
                    dCSP.CreateEncryptor(keyIV, keyIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the padded last block; reading the MemoryStream before it
                // would lose the end of the ciphertext.
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch (System.Exception error)
            {
                // Every failure, including a key of the wrong length, is rethrown as a plain
                // Exception with a prefixed message, so the original exception type is lost.
                throw new Exception("加密出错：" + error.Message);
            }
        }

        public static string DESDecrypt(string decryptString)
        {
            return clsDESHelper.DESDecrypt(decryptString, clsDESHelper.Key);
        }

        public static string DESDecrypt(string decryptString, string sKey)
        {
            // There is no try/catch here. Bad Base64 raises FormatException, and a wrong key or
            // damaged data normally raises CryptographicException at FlushFinalBlock; both reach
            // the caller directly.
            byte[] keyIV = Encoding.UTF8.GetBytes(sKey);
            byte[] inputByteArray = Convert.FromBase64String(decryptString);
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
            dCSP.Mode = CipherMode.CBC;
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream,
                dCSP.CreateDecryptor(keyIV, keyIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();
            return Encoding.UTF8.GetString(mStream.ToArray());
        }

        /// <summary>
        /// Default key for the one-argument overloads; its UTF-8 bytes must be 8 long.
        /// </summary>
        private static string Key = "KEY_HERE";

        public static string Encode(string source, string _DESKey)
        {
            #region 加密操作
            StringBuilder sb = new StringBuilder();
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {

                byte[] key = System.Text.Encoding.ASCII.GetBytes(_DESKey);

                byte[] iv = System.Text.Encoding.ASCII.GetBytes(_DESKey);

                byte[] dataByteArray = System.Text.Encoding.UTF8.GetBytes(source);


                des.Mode = CipherMode.CBC;

                des.Key = key;

                des.IV = iv;

                string encrypt = "";

                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
                    {

                        cs.Write(dataByteArray, 0, dataByteArray.Length);

                        cs.FlushFinalBlock();

                        // Read inside the using block so the final block flushed above is already
                        // in the stream.
                        encrypt = Convert.ToBase64String(ms.ToArray());

                    }
                }

                return encrypt;
            }
            #endregion
        }


        public static string Decode(string source, string sKey)
        {
            #region 解密操作

            byte[] dataByteArray = Convert.FromBase64String(source);

            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {

                // Mode is left at the provider's default, CBC, which matches Encode.
                des.Key = System.Text.Encoding.ASCII.GetBytes(sKey);

                des.IV = System.Text.Encoding.ASCII.GetBytes(sKey);

                MemoryStream ms = new MemoryStream();
                String decrypt;
                using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
                {

                    cs.Write(dataByteArray, 0, dataByteArray.Length);

                    cs.FlushFinalBlock();

                    cs.Close();
                }
                // MemoryStream.ToArray still returns the data after the CryptoStream has closed
                // the stream.
                decrypt = System.Text.Encoding.UTF8.GetString(ms.ToArray());

                ms.Close();
                return decrypt;


            }
            #endregion

        }


    }
}
