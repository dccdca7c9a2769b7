/*
 * Reads the database connection settings once, in the constructor, from two registry keys at the
 * same path, and caches them in fields exposed as properties. Setting SQLInstance or MachineName
 * writes to the current-user key first and then updates the cache, so any OpRegistry built
 * afterwards reads the new value.
 */
using System; 
using Microsoft.Win32; 

using System.Windows.Forms;

namespace PrideNia.ConnectInfo
{
	/// <summary>
	/// Database name and login come from the machine-wide key; machine and instance are per user.
	/// </summary>
	public class OpRegistry
	{
		private const string REGISTRY_KEY = @"Software\MIVOLIX\i-Space\DBSettings";

		/// <summary>
		/// Every field starts empty, so the getters return "" rather than null when a registry read
		/// fails or a value is missing.
		/// </summary>
		private string m_SQLInstance = "";
		private string m_DB = "";
		private string m_Machine = "";
		private string m_User = "";
		private string m_Password = "";

		public OpRegistry()
		{
			RegistryKey oRegKey = null;
			RegistryKey oRegKeyMachine = null;
			try
			{
				oRegKey = Registry.LocalMachine.OpenSubKey(REGISTRY_KEY, false); 
				// CreateSubKey creates the current-user key if it is missing, so a first run gets
				// empty instance and machine values instead of an error.
				oRegKeyMachine = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY);   

				// If the machine-wide key is absent, OpenSubKey returns null, this throws, and all
				// fields stay empty.
				this.m_DB = (string) oRegKey.GetValue("DB",""); 
				this.m_User = (string) oRegKey.GetValue("User",""); 
				this.m_Password = (string) oRegKey.GetValue("Password",""); 
				this.m_SQLInstance = (string) oRegKeyMachine.GetValue("SQLInstance",""); 
				this.m_Machine = (string) oRegKeyMachine.GetValue("Machine",""); 

				oRegKey.Close(); 
				oRegKeyMachine.Close(); 
			}
			catch (System.Threading.ThreadAbortException abet)
			{
				throw abet;
			} 
			catch (Exception eErr)
			{
				// Closes whichever keys were opened before the failure and then shows the message;
				// the object is still built and keeps any fields read so far.
				if (oRegKey != null) oRegKey.Close(); 
				if (oRegKeyMachine != null) oRegKeyMachine.Close(); 
                System.Windows.Forms.MessageBox.Show(eErr.Message);
			}
		}

		public string DbName
		{
			get {return m_DB; }
		}

		public string DbUser
		{
			get {return m_User; }
		}

		public string DbPassword
		{
			get {return m_Password; }
		}

		
		public string SQLInstance
		{
			get {return m_SQLInstance; }
			set 
			{
				// The registry write comes before the field update, so if the write throws, the
				// cached value stays unchanged.
				RegistryKey oRegKey = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY);   
				oRegKey.SetValue("SQLInstance",value); 
				oRegKey.Close(); 

				this.m_SQLInstance = value;
			}
		}

		public string MachineName
		{
			get {return m_Machine; }
			set 
			{
				RegistryKey oRegKey = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY);   
				oRegKey.SetValue("Machine",value); 
				oRegKey.Close(); 

				this.m_Machine = value;
			}
		}
	}
}
