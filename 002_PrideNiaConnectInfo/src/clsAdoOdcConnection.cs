/*
 * Builds SQL Server connection strings from the settings OpRegistry reads, and wraps one
 * SqlConnection that is configured at construction. For Location.Server a machine name must be
 * set: the plain template is used when no instance is set, and the instance template otherwise.
 * For Location.Local the local computer name and a fixed instance name are used. GetSqlConnection
 * returns the connection only when CreateConnection set blConOK, and the connection is configured
 * here but never opened.
 */
using System; 
using System.Data.SqlClient; 


using System.Windows.Forms;
using static PrideNia.Data.FixedType;

namespace PrideNia.ConnectInfo
{
	public class clsAdoOdcConnection
	{

		/// <summary>
		/// The placeholders are user, machine, instance, catalog and password, in that order. For
		/// example, machine DBHOST with instance SQL1 gives the data source "DBHOST\SQL1". Pooling
		/// is off, so each open makes a new physical connection.
		/// </summary>
		private const string szConInst = "pooling=false;packet size=4096;user id={0};data source=\"{1}\\{2}\";persist security info=True;initial catalog={3};password=\"{4}\"";
		private const string szCon = "pooling=false;packet size=4096;user id={0};data source={1};persist security info=True;initial catalog={2};password=\"{3}\"";


		private SqlConnection sqlCon;
        /// <summary>
        /// Stays false unless a supported location produced a connection string; GetSqlConnection
        /// checks it before handing out sqlCon.
        /// </summary>
        private Boolean blConOK = false;

		public clsAdoOdcConnection(Location oLocation)
		{
			try
			{
				this.CreateConnection( oLocation );
			}
			catch (System.Threading.ThreadAbortException abet)
			{
				throw abet;
			} 
			catch (Exception eErr)
			{
                // A failure here only shows a message, so the object still exists with blConOK
                // false, and GetSqlConnection returns null.
                System.Windows.Forms.MessageBox.Show(eErr.Message);
			}
		}

		public SqlConnection GetSqlConnection()
		{
			if(this.blConOK == false)
				return null;

			return this.sqlCon;
		}

		
		/// <summary>
		/// Makes the same template choice as CreateConnection but only returns the string. The
		/// result is empty when the server machine name is unset or the location is neither Server
		/// nor Local.
		/// </summary>
		public string GetConnectionString(Location oLocation)
		{
			string strConString = "";
			OpRegistry oOpRegistry = new OpRegistry();

            //Server
            if (oLocation == Location.Server)
            {
                if (oOpRegistry.MachineName != "")
                {
                    if (oOpRegistry.SQLInstance == "")
                    {
                        strConString = string.Format(szCon, oOpRegistry.DbUser, oOpRegistry.MachineName, oOpRegistry.DbName, oOpRegistry.DbPassword);
                    }
                    else
                    {
                        strConString = string.Format(szConInst, oOpRegistry.DbUser, oOpRegistry.MachineName, oOpRegistry.SQLInstance, oOpRegistry.DbName, oOpRegistry.DbPassword);
                    }
                }
            }
            //Client
            else if (oLocation == Location.Local)
            {
                // The client always uses its own machine name with the fixed MIVOLIX instance and
                // ignores the registry machine and instance values.
                strConString = string.Format(szConInst, oOpRegistry.DbUser, System.Environment.MachineName, "MIVOLIX", oOpRegistry.DbName, oOpRegistry.DbPassword);
            }
			return strConString;
		}

		
		private void CreateConnection(Location oLocation)
		{
			
			sqlCon = new SqlConnection();
			OpRegistry oOpRegistry = new OpRegistry();

            if (oLocation == Location.Server)
            {
                if (oOpRegistry.MachineName != "")
                {
                    if (oOpRegistry.SQLInstance == "")
                        this.sqlCon.ConnectionString = string.Format(szCon, oOpRegistry.DbUser, oOpRegistry.MachineName, oOpRegistry.DbName, oOpRegistry.DbPassword);
                    else
                        this.sqlCon.ConnectionString = string.Format(szConInst, oOpRegistry.DbUser, oOpRegistry.MachineName, oOpRegistry.SQLInstance, oOpRegistry.DbName, oOpRegistry.DbPassword);
                    blConOK = true;
                }
            }
            else
            {
                if (oLocation == Location.Local)
                {
                    this.sqlCon.ConnectionString = string.Format(szConInst, oOpRegistry.DbUser, System.Environment.MachineName, "MIVOLIX", oOpRegistry.DbName, oOpRegistry.DbPassword);
                    blConOK = true;
                }
                else
                    blConOK = false;
            }
		}
	}
}
