/*
 * Encrypts a file into a ".enc" container in the temp folder and restores it, using DES with the
 * key and IV both built from a four-digit numeric password written twice. EncryptFile copies the
 * source into the temp folder and writes a header of two length-prefixed Base64 strings: the
 * encrypted password, then the encrypted original file name. It then streams the encrypted body of
 * the copy after the header and deletes the copy. DecryptFile reads the header in the same order,
 * checks the decrypted password against the one given, and recovers the original name. It then
 * decrypts the remaining bytes into a new file whose name does not collide with an existing one.
 * Failures show a message box and return null instead of throwing.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace PrideNiaEnc
{
    public partial class EncrptDecrpt
    {
        /***************************************************************************
         * 関数名 : AddAccessRights_FULL
         * 機能　 : 対象ファイルのアクセス属性をフルコントロールにする。
         * 引数   : pFileName:ファイルパス。
         ***************************************************************************/
        [DllImport("Ikxxp.dll")]
        public static extern int AddAccessRights_FULL(string pFileName);


        /// <summary>
        /// Encrypts UTF-8 text with DES and returns Base64; for a four-digit password the 4 bytes
        /// pad to one 8-byte block, giving 12 Base64 characters.
        /// </summary>
        private static string EncryptString(string str, string key)
        {
            byte[] bytStr = System.Text.Encoding.UTF8.GetBytes(str);

            DESCryptoServiceProvider descsp = new DESCryptoServiceProvider();
            byte[] bytKey = System.Text.Encoding.UTF8.GetBytes(key);

            // Key and IV are both built by ResizeBytesArray from the same key bytes, sized to the
            // provider's key and IV lengths (8 bytes each for DES).
            descsp.Key = ResizeBytesArray(bytKey, descsp.Key.Length);
            descsp.IV = ResizeBytesArray(bytKey, descsp.IV.Length);

            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            ICryptoTransform desencrypt = descsp.CreateEncryptor();
            CryptoStream cs = new CryptoStream(ms, desencrypt, CryptoStreamMode.Write);

            cs.Write(bytStr, 0, bytStr.Length);

            // FlushFinalBlock writes the padded last block; ToArray must come after it, or the
            // output would lack that block and fail to decrypt.
            cs.FlushFinalBlock();

            byte[] bytOut = ms.ToArray();

            cs.Close();
            ms.Close();

            return System.Convert.ToBase64String(bytOut);
        }

        /// <summary>
        /// Reverses EncryptString by decoding the Base64, decrypting with the same key and IV
        /// derivation and reading the result as UTF-8; a wrong key usually throws on bad padding,
        /// which callers catch.
        /// </summary>
        private static string DecryptString(string str, string key)
        {
            DESCryptoServiceProvider descsp = new DESCryptoServiceProvider();

            byte[] bytKey = System.Text.Encoding.UTF8.GetBytes(key);

            descsp.Key = ResizeBytesArray(bytKey, descsp.Key.Length);
            descsp.IV = ResizeBytesArray(bytKey, descsp.IV.Length);

            byte[] bytBuffer = System.Convert.FromBase64String(str);

            System.IO.MemoryStream ms = new System.IO.MemoryStream(bytBuffer);
            ICryptoTransform desdecrypt = descsp.CreateDecryptor();
            CryptoStream cs = new CryptoStream(ms, desdecrypt, CryptoStreamMode.Read);
            System.IO.StreamReader sr = new System.IO.StreamReader(cs, System.Text.Encoding.UTF8);
            string retStr = sr.ReadToEnd();
            sr.Close();
            cs.Close();
            ms.Close();

            return retStr;
        }

        /// <summary>
        /// Accepts only exactly four characters, each an ASCII digit (bytes 48 to 57); non-ASCII
        /// characters encode as '?' and are rejected.
        /// </summary>
        private static bool chkKey(string key)
        {
            if (key.Length != 4)
            {
                return false;
            }
            byte[] bytPassword = System.Text.Encoding.ASCII.GetBytes(key);
            for (int i = 0; i < key.Length; i++)
            {
                if ((bytPassword[i] < 48) || (57 < bytPassword[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the path of the new ".enc" file in the temp folder, or null after showing a
        /// message on any failure.
        /// </summary>
        public static string EncryptFile(string fileName, string key)
        {
            string encFileName = "";
            string workFilename = "";
            byte[] bytLen;
            CryptoStream sw = null;
            System.IO.FileStream fs = null;
            System.IO.FileStream fs2 = null;


            if (chkKey(key) == false)
            {
                MessageBox.Show("パスワードは数字４桁で入力してください。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            System.IO.FileInfo f;
            try
            {
                f = new System.IO.FileInfo(fileName);
                if (f.Exists == false)
                {
                    MessageBox.Show("指定のファイルが見つかりません。" + System.Environment.NewLine + fileName + System.Environment.NewLine + "暗号処理を中止します。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return null;
                }
                // A name with no extension is rejected before anything is copied.
                if (f.Extension.Length == 0)
                {
                    MessageBox.Show("指定のファイルはデータがありません。" + System.Environment.NewLine + fileName + System.Environment.NewLine + "暗号処理を中止します。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return null;
                }
                // The source is copied into the temp folder, and the encrypted body is read from
                // that copy, not from the original.
                workFilename = System.IO.Path.GetTempPath() + f.Name;

                int iWork = 1;
                // Adds an increasing counter to the name until no file with that name exists in
                // the temp folder.
                while (System.IO.File.Exists(workFilename))
                {
                    string sWork = System.IO.Path.GetFileNameWithoutExtension(fileName) + "(" + System.Convert.ToString(iWork)
                    + ")" + System.IO.Path.GetExtension(fileName).Substring(1);
                    workFilename = System.IO.Path.GetTempPath() + sWork;
                    iWork++;
                }
                f.CopyTo(workFilename, true);
                f = new System.IO.FileInfo(workFilename);
            }
            catch
            {
                MessageBox.Show("ファイル処理でエラーが発生しました。" + System.Environment.NewLine + fileName + System.Environment.NewLine + "暗号処理を中止します。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            //DESアルゴリズムのオブジェクトを作る (暗号化のキー入力)
            DESCryptoServiceProvider descsp;
            try
            {
                descsp = new DESCryptoServiceProvider();
                // The password doubled, e.g. "1234" becomes "12341234", gives 8 UTF-8 bytes,
                // matching the 8-byte DES key and IV.
                byte[] bytKey = System.Text.Encoding.UTF8.GetBytes(key + key);
                descsp.Key = ResizeBytesArray(bytKey, descsp.Key.Length);
                descsp.IV = ResizeBytesArray(bytKey, descsp.IV.Length);
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                f.Delete();
                return null;
            }
            try
            {
                // The output is "name.enc"; on a collision it becomes "name(n)_ext.enc", e.g.
                // "report.txt" gives "report(1)_txt.enc", the form DecryptFile parses after the
                // last underscore.
                encFileName = System.IO.Path.GetTempPath() + System.IO.Path.GetFileNameWithoutExtension(fileName) + ".enc";

                int iLength = 1;
                while (System.IO.File.Exists(encFileName))
                {
                    string sWork = System.IO.Path.GetFileNameWithoutExtension(fileName)
                                   + "(" + System.Convert.ToString(iLength) + ")" + "_"
                                   + System.IO.Path.GetExtension(fileName).Substring(1) + ".enc";
                    encFileName = System.IO.Path.GetTempPath() + sWork;
                    iLength++;
                }
                fs2 = new System.IO.FileStream(encFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            }
            catch (Exception e)
            {
                MessageBox.Show("暗号化ファイルが作成できません。" + System.Environment.NewLine + e.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                f.Delete();
                return null;
            }

            try
            {
                // First header field: the password encrypted under its doubled form; its 12 Base64
                // characters fit the one-byte length.
                string str = EncryptString(key, key + key);
                int pPasswordLth = str.Length;
                bytLen = new byte[1];
                bytLen[0] = (byte)pPasswordLth;
                fs2.Write(bytLen, 0, bytLen.Length);
                bytLen = System.Text.Encoding.UTF8.GetBytes(str);
                fs2.Write(bytLen, 0, bytLen.Length);
                bytLen = null;
            }
            catch (Exception e)
            {
                MessageBox.Show("暗号処理でエラーが発生しました。" + e.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                f.Delete();
                return null;
            }
            try
            {
                // Second header field: the original file name with extension; a 300-character
                // string is written as 255, 1, 44, and the largest length this can express is
                // 65535.
                string str = EncryptString(System.IO.Path.GetFileName(fileName), key + key);
                int FilenameLth = str.Length;
                //Base64の長さは4の倍数で255にならないため、255の後の2バイトで255以上の長さを表す
                bytLen = (FilenameLth < 255) ? new byte[] { (byte)FilenameLth } : new byte[] { 255, (byte)(FilenameLth >> 8), (byte)FilenameLth };
                fs2.Write(bytLen, 0, bytLen.Length);
                bytLen = System.Text.Encoding.UTF8.GetBytes(str);
                fs2.Write(bytLen, 0, bytLen.Length);
                bytLen = null;
            }
            catch (Exception e)
            {
                MessageBox.Show("暗号処理でエラーが発生しました。" + e.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                f.Delete();
                fs2.Close();
                return null;
            }
            try
            {
                // The CryptoStream wraps fs2, so the ciphertext goes straight after the header in
                // the same file; closing it writes the final padded block, so that close must come
                // before fs2's.
                ICryptoTransform desencrypt = descsp.CreateEncryptor();
                sw = new CryptoStream(fs2, desencrypt, CryptoStreamMode.Write);
                fs = new System.IO.FileStream(workFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                byte[] buffer = new byte[256];
                int size;
                while ((size = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    sw.Write(buffer, 0, size);
                }
                sw.Close();
                fs2.Close();
                fs.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show("暗号処理でエラーが発生しました。" + e.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                sw.Close();
                fs2.Close();
                fs.Close();
                System.IO.FileInfo fw = new System.IO.FileInfo(encFileName);
                if (fw.Exists == true)
                {
                    fw.Delete();
                }
                return null;
            }
            // The temp copy may carry a read-only attribute, which must be cleared before it can
            // be deleted.
            if (f.Exists == true)
            {
                if ((f.Attributes & System.IO.FileAttributes.ReadOnly) != 0)
                {
                    try
                    {
                        f.Attributes = System.IO.FileAttributes.Normal;
                    }
                    catch
                    {
                        MessageBox.Show("ファイルに読み取り専用属性がついているため、削除できませんでした。" + System.Environment.NewLine + fileName, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            try
            {
                // Failure to delete the temp copy is ignored; the encrypted file path is still
                // returned.
                f.Delete();
            }
            catch { }

            try
            {
                // Any failure of the native access call, including a missing library, is ignored.
                AddAccessRights_FULL(encFileName);
            }
            catch (System.Exception)
            {
            }
            return encFileName;
        }

        /// <summary>
        /// Returns the path of the restored file, or null; an empty DirName writes it beside the
        /// ".enc" file.
        /// </summary>
        public static string DecryptFile(string fileName, string key, string DirName)
        {
            string realFilename;
            string pOriginalName = "";
            CryptoStream sr = null;

            if (chkKey(key) == false)
            {
                MessageBox.Show("パスワードが間違っています。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            System.IO.FileInfo f = null;
            // The extension check ignores case, so ".ENC" is also accepted.
            if (fileName.ToLower().EndsWith(".enc") == false)
            {
                MessageBox.Show("暗号化されているファイルではありません。" + System.Environment.NewLine + fileName + System.Environment.NewLine + "復号処理を中止します。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            try
            {
                f = new System.IO.FileInfo(fileName);
                if (f.Exists == false)
                {
                    MessageBox.Show("指定のファイルが見つかりません。" + System.Environment.NewLine + fileName + System.Environment.NewLine + "復号処理を中止します。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return null;
                }
                if (f.Extension.Length == 0)
                {
                    MessageBox.Show("指定のファイルはデータがありません。" + System.Environment.NewLine + fileName + System.Environment.NewLine + "復号処理を中止します。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return null;
                }
            }
            catch
            {
                MessageBox.Show("ファイル処理でエラーが発生しました。" + System.Environment.NewLine + fileName + System.Environment.NewLine + "復号処理を中止します。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            //暗号化されたファイルを読み取る
            System.IO.FileStream fsw = null;
            try
            {
                fsw = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                byte[] bytLen;
                Int32 Len = 0;
                string WkStr = "";
                try
                {
                    // ReadByte returns -1 at the end of the stream; the array allocation or ToByte
                    // then throws, and the outer catch reports it as a wrong password.
                    Len = fsw.ReadByte();
                }
                catch
                {
                    throw;
                }
                bytLen = new byte[Len];
                for (int i = 0; i < Len; i++)
                {
                    bytLen[i] = System.Convert.ToByte(fsw.ReadByte());
                }
                WkStr = System.Text.Encoding.UTF8.GetString(bytLen);
                WkStr = DecryptString(WkStr, key + key);
                // A wrong password usually throws inside DecryptString; a decrypted value that
                // differs is rejected here with the same message.
                if (key != WkStr)
                {
                    MessageBox.Show("パスワードが間違っています。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    fsw.Close();
                    return null;
                }
                try
                {
                    Len = fsw.ReadByte();
                }
                catch
                {
                    throw;
                }
                // The 255 marker means a big-endian two-byte length follows, e.g. 1 and 44 give
                // 1*256+44=300.
                if (Len == 255)
                {
                    Len = fsw.ReadByte() * 256 + fsw.ReadByte();
                }
                bytLen = new byte[Len];
                WkStr = "";
                for (int i = 0; i < Len; i++)
                {
                    bytLen[i] = System.Convert.ToByte(fsw.ReadByte());
                }
                WkStr = System.Text.Encoding.UTF8.GetString(bytLen);
                WkStr = DecryptString(WkStr, key + key);
                // Backslashes become slashes, so GetFileName keeps only the last path segment
                // whichever separator was used.
                pOriginalName = System.IO.Path.GetFileName(WkStr.Replace('\\', '/'));
            }
            catch (Exception)
            {
                MessageBox.Show("パスワードが間違っています。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                if (fsw != null)
                {
                    fsw.Close();
                }
                return null;
            }

            //DESアルゴリズムのオブジェクトを作る (復号のキー入力)
            try
            {
                DESCryptoServiceProvider descsp = new DESCryptoServiceProvider();
                byte[] bytKey = System.Text.Encoding.UTF8.GetBytes(key + key);
                descsp.Key = ResizeBytesArray(bytKey, descsp.Key.Length);
                descsp.IV = ResizeBytesArray(bytKey, descsp.IV.Length);
                ICryptoTransform desdecrypt = descsp.CreateDecryptor();
                // The decryptor reads fsw from its current position, right after the header, so
                // the header layout must match EncryptFile exactly.
                sr = new CryptoStream(fsw, desdecrypt, CryptoStreamMode.Read);
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                fsw.Close();
                return null;
            }

            //書き込みファイール用ストリームオブジェクト作成
            System.IO.FileStream fs;
            try
            {
                string pExtName = "";
                try
                {
                    // Holds the original extension without its dot; it stays empty when the name
                    // has no extension.
                    pExtName = System.IO.Path.GetExtension(pOriginalName).Substring(1);
                }
                catch { }
                // The text between the last underscore and ".enc" is taken as an extension:
                // "report(1)_txt.enc" with original "report.txt" gives "report(1).txt", while
                // "my_file.enc" with original "my_file.doc" gives "my_file.doc".
                if (f.Name.LastIndexOf("_") != -1)
                {
                    if (pExtName != "")
                    {
                        string pExt = f.Name.Substring(f.Name.LastIndexOf("_") + 1, f.Name.Length - f.Name.LastIndexOf("_") - 1 - f.Extension.Length);
                        if (pExtName == pExt)
                        {
                            realFilename = f.Name.Substring(0, f.Name.LastIndexOf("_")) + "." + pExt;
                        }
                        else
                        {
                            realFilename = System.IO.Path.GetFileNameWithoutExtension(fileName) + "." + pExtName;
                        }
                    }
                    else
                    {
                        // With no original extension, "a_b.enc" becomes "a.b".
                        realFilename = f.Name.Substring(0, f.Name.LastIndexOf("_")) + "." + f.Name.Substring(f.Name.LastIndexOf("_") + 1, f.Name.Length - f.Name.LastIndexOf("_") - 1 - f.Extension.Length);
                    }
                }
                else
                {
                    // A ".enc" name without an underscore restores the stored original name as is.
                    realFilename = pOriginalName;
                }
                if (DirName == "")
                {
                    realFilename = f.DirectoryName + "\\" + realFilename;
                }
                else
                {
                    realFilename = DirName + "\\" + realFilename;
                }
                string pPathFile = realFilename;
                int iLength = 1;       //ファイルが存在しているか
                // Counters are built from the first candidate path, so "report.txt" goes to
                // "report(1).txt", then "report(2).txt", never "report(1)(2).txt".
                while (System.IO.File.Exists(realFilename))
                {
                    string sWork = System.IO.Path.GetFileNameWithoutExtension(pPathFile) + "("
                                  + System.Convert.ToString(iLength)
                                  + ")"
                                  + System.IO.Path.GetExtension(realFilename);
                    realFilename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(realFilename), sWork);
                    iLength++;
                }
                fs = new System.IO.FileStream(realFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            }
            catch (Exception e2)
            {
                MessageBox.Show("復号ファイルが作成できません。" + System.Environment.NewLine + e2.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                try
                {
                    sr.Close();
                }
                catch { }
                fsw.Close();
                return null;
            }
            try
            {
                //復号ファイルを書き込む
                byte[] buffer = new byte[256];
                int iSize;
                // Reads until the decryptor returns 0; a wrong key or damaged body throws here
                // when the final padding is checked.
                while ((iSize = sr.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fs.Write(buffer, 0, iSize);
                }
            }
            catch (Exception e2)
            {
                MessageBox.Show("復号ファイルが作成できません。" + System.Environment.NewLine + e2.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                try
                {
                    sr.Close();
                }
                catch { }
                fsw.Close();
                fs.Close();

                System.IO.FileInfo fw = new System.IO.FileInfo(realFilename);
                // A partly written output is deleted only when it is still empty.
                if (fw.Length == 0 && fw.Exists)
                {
                    fw.Delete();
                }
                return null;
            }
            // The decryptor is closed first so its final block is processed before the streams
            // close.
            sr.Close();
            fsw.Close();
            fs.Close();
            return realFilename;
        }
    }
}
