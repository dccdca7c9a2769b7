/*
 * Runs as a setup tool for a storage product. After an information dialog, it checks two things:
 * that the current user is in the built-in Administrators role, and that the product's registry
 * key exists. It then writes a Shift-JIS batch file to the temp folder that runs RegAsm.exe on the
 * coordination DLL beside this executable. The batch first unregisters the DLL when that file
 * already exists, then registers it. Main waits for the batch process to exit and deletes the
 * file; a failed check ends with a warning dialog instead.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using Microsoft.Win32;

namespace YndDsReg
{
	public class CRegistDsModule : System.Windows.Forms.Form
	{
		//Document StorageのDLLファイル名
		private const string DLL_NAME = "MIVOLIX.PrideNia.Coordination.dll";
		//Document Storageの設定処理に使用するバッチファイル名
		private const string BATFILE_NAME = "MIVOLIX.PrideNia.Coordination.dll.bat";
		//RegAsm.exe
		private const string REGASM_EXE = "RegAsm.exe";

		/// <summary>
		///  必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CRegistDsModule()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer container is released only on explicit disposal, while the base call
			// runs in both cases.
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.Size = new System.Drawing.Size(300,300);
			this.Text = "CRegistDsModule";
		}
		#endregion

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main() 
		{
			//設定処理の動作概要の説明
			String strSetupMessage = "Document Storageへデータを転送するための初期設定を行います。" + "\n\n" +
									 "設定処理は自動的に行なわれます。" + "\n" +
									 "一時的に別のウインドウが起動しますが、特に操作する必要はありません。"  + Environment.NewLine;
									 
			// Shown before any check, so it appears even when the run is later aborted.
			MessageBox.Show( strSetupMessage ,"読んde!!ココ",MessageBoxButtons.OK,MessageBoxIcon.Information );
			//WindowsのAdministrator権限を所有しているかをチェック
			if( IsAdministratorsGroup() == true )
			{
				//Document Storageがインストールされてるのか
				if( IsDsInstalled() == true )
				{
					//正しい設定処理
					//文字コードをShiftJisに設定
					string strShiftJisFileCode;
					// The batch text is built in a fixed order: banner, optional unregister block,
					// then register block. The unregister block jumps to a label that only the
					// register block defines, so this order must be kept.
					strShiftJisFileCode = "@echo Document Storage へデータを転送するための初期設定を行ないます。" + Environment.NewLine;
					// RegAsm is taken from the directory of the runtime this process runs on.
					String strRegAsmExe = GetRegAsmPath();
					//登録解除コマンド
					if( IsInstalledCoordinationDll() == true )
					{
						// Added only when the DLL file already exists in the startup folder, so an
						// earlier registration is cleared before registering again.
						strShiftJisFileCode += UnRegistCommand( strRegAsmExe );
					}
					//登録コマンド
					strShiftJisFileCode += RegistCommand( strRegAsmExe );
					//バッチファイルの出力場所
					String strTempPath = Path.GetTempPath() + "\\" ;

					// Passing false replaces any earlier file of the same name; the Shift-JIS
					// encoding matches the Japanese echo text.
					using( System.IO.StreamWriter sw = new System.IO.StreamWriter( Path.Combine( strTempPath , BATFILE_NAME ), false, System.Text.Encoding.GetEncoding( "shift-jis" ) ) )
						sw.Write( strShiftJisFileCode );
					
					//バッチ処理の実行
					Process p = System.Diagnostics.Process.Start( Path.Combine( strTempPath , BATFILE_NAME ) );
					// Blocks until the batch window closes, including any pause after a failed
					// RegAsm run, so the file is deleted only afterwards.
					p.WaitForExit();

					//バッチファイルの削除
					File.Delete( Path.Combine( strTempPath , BATFILE_NAME ) );
				}
				else
				{
					//document Storageがインストールされていない
					String strErrMessage = "Document Storageがインストールされていません。" + Environment.NewLine;
					strErrMessage += "Document Storageをインストールしてから実行してください。" + Environment.NewLine;
					strErrMessage += "設定処理を中止します。";
					MessageBox.Show( strErrMessage ,"読んde!!ココ",MessageBoxButtons.OK,MessageBoxIcon.Warning );
				}
			}
			else
			{
				//AdministratorsGroupに所属していない
				String strErrMessage = "設定処理を行なうためには、Windowsの管理者(Administrator)権限を持つユーザーでログインする必要があります。" + Environment.NewLine;
				strErrMessage += "Windowsの管理者(Administrator)権限を持つユーザーでログインしてから、再度実行してください。" + Environment.NewLine;
				strErrMessage += "設定処理を中止します。";
				MessageBox.Show( strErrMessage ,"読んde!!ココ",MessageBoxButtons.OK,MessageBoxIcon.Warning );
			}
		}

		/// <summary>
		/// ユーザーがAdministratorsグループに所属しているかを調べる
		/// </summary>
		/// <returns>true:所属している　false:所属していない</returns>
		private static bool IsAdministratorsGroup()
		{
			WindowsIdentity wi = WindowsIdentity.GetCurrent();
			WindowsPrincipal wp = new WindowsPrincipal( wi );
			return wp.IsInRole( WindowsBuiltInRole.Administrator );
		}
		
		/// <summary>
		/// Document Storageがインストールされているか
		/// </summary>
		/// <returns>true:インストールされている　false:インストールされていない</returns>
		private static bool IsDsInstalled()
		{
			// An empty result covers both a missing key and a missing value. Any non-empty value
			// counts as installed, without checking that the folder exists.
			if( GetDsInstalledPath() != "" )
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Docment Storageのインストールディレクトリを取得する
		/// </summary>
		/// <remarks>レジストリを参照している</remarks>
		/// <returns></returns>
		private static String GetDsInstalledPath()
		{
			// Opened read-only under HKLM; the result is null when the key does not exist.
			RegistryKey regkey = Registry.LocalMachine.OpenSubKey( "Software\\MIVOLIX\\i-Space" );
			//レジストリが存在しない
			//つまりインストールされいない
			if ( regkey == null )
			{
				return "";
			}
			// The default covers a missing value; the cast expects a string-typed value.
			String strDir = (String)regkey.GetValue( "LocalInstallDir", "" );
			regkey.Close();
			return strDir;
		}

		/// <summary>
		/// 読んde!!ココ のインストールディレクトリを取得する
		/// </summary>
		/// <returns></returns>
		private static String GetYondeInstalledPath()
		{
			// The folder of this executable, with a trailing separator; the DLL path is built from
			// it.
			String strDir = Application.StartupPath + "\\";
			return strDir;
		}


		/// <summary>
		/// 読んde!!ココ の独自のインストールモジュールが
		/// これまでインストールされていたか
		/// </summary>
		/// <returns>true:　インストールされている　false:　インストールされていない</returns>
		private static bool IsInstalledCoordinationDll()
		{
			if ( File.Exists( Path.Combine( GetYondeInstalledPath(), DLL_NAME ) ))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// .Netの RegAsm.exe の絶対パスを取得
		/// </summary>
		/// <returns>RegAsm.exe の絶対パス</returns>
		private static String GetRegAsmPath()
		{
			// The directory of the CLR this process runs on; RegAsm.exe is expected inside it.
			String strNetFrameworkDir = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
			return Path.Combine( strNetFrameworkDir , REGASM_EXE );
		}
	
		/// <summary>
		/// 登録解除するコマンド生成
		/// </summary>
		/// <param name="strRegAsmExe">RegAsm.exe の絶対パス</param>
		/// <returns>登録解除コマンド</returns>
		private static String UnRegistCommand( String strRegAsmExe )
		{
			String strUnRegistCommand = "";
			strUnRegistCommand = "@echo はじめに現在の設定内容を解除した後、登録処理を行ないます。" + Environment.NewLine;
			// /n suppresses the RegAsm banner and /u unregisters; both paths are quoted so folders
			// with spaces work.
			strUnRegistCommand += "\"" + strRegAsmExe + "\" /n /u \"" + Path.Combine( GetYondeInstalledPath() , DLL_NAME ) + "\"" + Environment.NewLine + Environment.NewLine;
			//エラーチェック処理
			strUnRegistCommand += "@IF %ERRORLEVEL%==0 GOTO :NEXT" + Environment.NewLine;
			// On a nonzero exit code, the batch pauses so the error stays visible. It then jumps
			// to :END, skipping registration.
			strUnRegistCommand += "@pause" + Environment.NewLine;
			strUnRegistCommand += "GOTO :END" + Environment.NewLine;
			strUnRegistCommand += ":NEXT" + Environment.NewLine;
			return strUnRegistCommand;
		}
		
		/// <summary>
		/// 登録処理するコマンド生成
		/// </summary>
		/// <param name="strRegAsmExe">RegAsm.exe の絶対パス</param>
		/// <returns>登録コマンド</returns>
		private static String RegistCommand( String strRegAsmExe )
		{
			String strRegistCommand = "";
			// The same invocation without /u, registering the DLL from the startup folder.
			strRegistCommand = "\"" + strRegAsmExe + "\" /n \"" + Path.Combine( GetYondeInstalledPath() , DLL_NAME ) + "\"" + Environment.NewLine;
			//エラーチェック処理
			strRegistCommand += "@IF %ERRORLEVEL%==0 GOTO :END" + Environment.NewLine;
			// Success jumps straight to :END, and failure pauses first. This :END label is also
			// the target of the unregister block's failure path.
			strRegistCommand += "@pause" + Environment.NewLine;
			strRegistCommand += ":END" + Environment.NewLine;
			return strRegistCommand;
		}
	}
}
