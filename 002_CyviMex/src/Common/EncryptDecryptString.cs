using System;
using System.Text;
using System.Security.Cryptography;

namespace CyviMex.Common
{
    /// <summary>
    /// Encrypts text with a key derived from a password. Output is Base64, so it can be stored as
    /// plain text.
    /// </summary>
    class EncryptDecryptString
    {
        // 文字列を暗号化
        public static string EncryptString(string sourceString, string password)
        {
            // 暗号化アルゴリズムのインスタンスを作る
            RijndaelManaged rijndael = new RijndaelManaged();
            //キーを生成して、鍵と初期化ベクトルをプロパティにセットする
            byte[] key, iv;
            // With the default 256-bit key and 128-bit block, this yields a 32-byte key and a
            // 16-byte IV.
            GenerateKeyFromPassword(
                password, rijndael.KeySize, out key, rijndael.BlockSize, out iv);
            rijndael.Key = key;
            rijndael.IV = iv;

            //文字列をUTF-8のバイト配列に変換する
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sourceString);

            //暗号化する
            System.Security.Cryptography.ICryptoTransform encryptor =
                rijndael.CreateEncryptor();
            // A null sourceString fails above in GetBytes. An empty string still produces one
            // padded block.
            byte[] encBytes = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
            //後始末
            encryptor.Dispose();
            // The key above comes from a password written in the code, so the result is also
            // protected with the Windows user's own key; only that user can read it back.
            encBytes = ProtectedData.Protect(encBytes, null, DataProtectionScope.CurrentUser);

            //バイナリデータを、Base64という方法で文字列に変換する
            return System.Convert.ToBase64String(encBytes);
        }


        // 文字列を復号化
        public static string DecryptString(string sourceString, string password)
        {
            // Null or empty input decrypts to an empty string without touching the password.
            if (string.IsNullOrEmpty(sourceString))
                return "";
            //RijndaelManagedオブジェクトを作る
            RijndaelManaged rijndael = new RijndaelManaged();
            //キーを生成して、鍵と初期化ベクトルをプロパティにセットする
            byte[] key, iv;
            GenerateKeyFromPassword(
                password, rijndael.KeySize, out key, rijndael.BlockSize, out iv);
            rijndael.Key = key;
            rijndael.IV = iv;

            //Base64文字列をbyte配列に戻す
            byte[] bytes = System.Convert.FromBase64String(sourceString);
            // Text saved before the user's key was added fails here and is decrypted as it is.
            try { bytes = ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser); } catch (CryptographicException) { }

            //復号化する
            System.Security.Cryptography.ICryptoTransform decryptor =
                rijndael.CreateDecryptor();
            // A wrong password or altered text usually fails here on the padding check and throws
            // instead of returning text.
            byte[] decBytes = decryptor.TransformFinalBlock(bytes, 0, bytes.Length);
            //後始末
            decryptor.Dispose();

            //byte配列を文字列に戻す
            return System.Text.Encoding.UTF8.GetString(decBytes);
        }

        //パスワードから共有鍵と初期化ベクタを生成する
        private static void GenerateKeyFromPassword(
            string password, int keySize, out byte[] key, int blockSize, out byte[] iv)
        {
            //パスワードから共有鍵と初期化ベクタを作る
            //saltを決める
            byte[] salt = System.Text.Encoding.UTF8.GetBytes("saltは必ず8バイト以上");
            //Rfc2898DeriveBytesオブジェクトを作る
            System.Security.Cryptography.Rfc2898DeriveBytes deriveBytes =
                new System.Security.Cryptography.Rfc2898DeriveBytes(password, salt);
            //反復処理回数を指定する
            deriveBytes.IterationCount = 1000;
            //共有鍵を生成する
            key = deriveBytes.GetBytes(keySize / 8);
            //初期化ベクタを生成する
            iv = deriveBytes.GetBytes(blockSize / 8);
        }

    }
}
