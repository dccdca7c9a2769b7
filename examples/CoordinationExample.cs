using System;
using System.Reflection;
using MIVOLIX.PrideNia.Coordination;

namespace PrideNia.Examples
{
	/// <summary>
	/// MIVOLIX.PrideNia.Coordination: the OCR application's part. It creates ViewInfo or DataEntry as
	/// the host does through COM, calls the named method with the given arguments and prints the code.
	/// </summary>
	public static class CoordinationExample
	{
		// args: method arguments..., e.g. DS_GetFileBoxList out.xml false 2
		public static int Run(string[] args)
		{
			object target = typeof(IDataEntry).GetMethod(args[0]) != null ? (object)new DataEntry() : new ViewInfo();
			MethodInfo method = target.GetType().GetMethod(args[0]);
			ParameterInfo[] parameters = method.GetParameters();
			object[] values = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
				values[i] = Convert.ChangeType(args[i + 1], parameters[i].ParameterType);
			int code = (int)method.Invoke(target, values);
			Console.WriteLine(args[0] + ": " + code);
			return 0;
		}
	}
}
