/*
 * Registers and removes the Windows shell association for ".enc" files under HKEY_CLASSES_ROOT,
 * keyed by the application's product name.
 */
using Microsoft.Win32;
using System.Windows.Forms;


namespace PrideNiaEnc
{
    public class EntExtent
    {
        /// <summary>
        /// Maps ".enc" to a ProgID named after the product, whose open command runs this executable
        /// (quoted) with the file path as "%1" and whose icon is the executable's first icon; any
        /// registry failure is silently ignored.
        /// </summary>
        public static void EntryExtention()
        {
            //拡張子の設定
            string ext = ".enc";
            string argType = "\"" + System.Windows.Forms.Application.ExecutablePath + "\" %1";
            string keyname = System.Windows.Forms.Application.ProductName;
            string typeName = "Contoso Secret File";
            string verb = "open";
            string caption = "暗号解除で開く(&O)";
            int index = 0;
            try
            {
                RegistryKey rKey = Registry.ClassesRoot.CreateSubKey(ext);
                rKey.SetValue("", keyname);
                rKey.Close();

                RegistryKey rkey2 = Registry.ClassesRoot.CreateSubKey(keyname);
                rkey2.SetValue("", typeName);
                rkey2 = rkey2.CreateSubKey(@"shell\" + verb);
                rkey2.SetValue("", caption);
                rkey2 = rkey2.CreateSubKey("command");
                rkey2.SetValue("", argType);
                rkey2.Close();

                RegistryKey rKey3 = Registry.ClassesRoot.CreateSubKey(keyname + @"\DefaultIcon");
                string path = Application.ExecutablePath;
                rKey3.SetValue("", path + "," + index.ToString());
                rKey3.Close();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Removes both keys; absent keys are not an error, and other failures are ignored.
        /// </summary>
        public static void DelExtention()
        {
            //拡張子の設定
            string ext = ".enc";
            string keyname = System.Windows.Forms.Application.ProductName;
            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree(ext, false);
                Registry.ClassesRoot.DeleteSubKeyTree(keyname, false);
            }
            catch
            { }

        }
    }
}
