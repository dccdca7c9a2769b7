using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PrideNia.Tests
{
	/// <summary>
	/// Answers the message boxes that the code under test shows: a Windows Forms timer on the test's
	/// thread records each open MessageBox's text and clicks the wanted button (the first by default).
	/// </summary>
	public sealed class MessageBoxes : IDisposable
	{
		public readonly List<string> Texts = new List<string>();
		public DialogResult Answer = DialogResult.None;
		private readonly Timer timer = new Timer { Interval = 100 };

		public MessageBoxes()
		{
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
				{
					Texts.Add((string)Field(form, "msgbox_text"));
					Button[] buttons = (Button[])Field(form, "buttons");
					(buttons.FirstOrDefault(b => b != null && b.DialogResult == Answer) ?? buttons.First(b => b != null)).PerformClick();
				}
			};
			timer.Start();
		}

		private static object Field(Form form, string name)
		{
			return form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		public string All { get { return string.Join("\n", Texts); } }

		public void Dispose()
		{
			timer.Dispose();
		}
	}
}
