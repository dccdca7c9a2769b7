using System; 
using Microsoft.Win32; 

using System.Windows.Forms;

namespace PrideNia.ConnectInfo
{
	/// <summary>
	/// Database name comes from the machine-wide key; machine and instance are per user.
	/// </summary>
	public class OpRegistry
	{
		private const string REGISTRY_KEY = @"Software\MIVOLIX\i-Space\DBSettings";

		private string m_SQLInstance;
		private string m_DB;
		private string m_Machine;

		public OpRegistry()
		{
			try
			{
				RegistryKey oRegKey = Registry.LocalMachine.OpenSubKey(REGISTRY_KEY, false); 
				// CreateSubKey makes the per-user key if absent, so a missing user key yields
				// empty values rather than an error.
				RegistryKey oRegKeyMachine = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY);   

				// If the machine-wide key is absent, OpenSubKey returns null, this throws, and all
				// three fields stay null.
				this.m_DB = (string) oRegKey.GetValue("DB",""); 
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
                System.Windows.Forms.MessageBox.Show(eErr.Message);
			}
		}

		public string DbName
		{
			get {return m_DB; }
		}

		
		public string SQLInstance
		{
			get {return m_SQLInstance; }
			// Writes through to the per-user registry key before updating the cached value.
			set 
			{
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
