/*
 * Builds an extra message advising the user to run the program as administrator when the OS looks
 * like Vista or later, and returns nothing otherwise.
 */
using System;
using Microsoft.Win32;

namespace PrideNia.Data
{
	public class VistaCapable
	{
		/// <summary>
		/// Windows Vistaの警告メッセージを取得する
		/// </summary>
		/// <returns>Windows Vista場合は警告メッセージ。Vista以外の場合は空白文字列</returns>
		public static string GetVistaWarningMessage()
		{
			if (OSVersionIsVista())
			{
				return
					System.Environment.NewLine
					+ "プログラムが管理者として実行されていない可能性があります。" + System.Environment.NewLine
					+ "Windows Vistaでご使用の場合は、プログラムアイコンを右クリックし「管理者として実行」でプログラムを起動してください。";
			}

			// Appending this empty result to another message leaves that message unchanged.
			return "";
		}

		/// <summary>
		/// OSのバージョに対応しているか判定する
		/// </summary>
		private static bool OSVersionIsVista()
		{
			// Any NT version with major number 6 or higher counts, so version 6.1 also gets the
			// warning.
			if (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT
				&& System.Environment.OSVersion.Version.Major >= 6)//メジャーバージョンが6以上。
			{
				return true;
			}

			return false;
		}
	}
}
