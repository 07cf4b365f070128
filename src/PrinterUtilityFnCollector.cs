/*
 * Loads each DLL in a folder whose file name is not excluded. For every exported, non-abstract
 * class implementing IPrinterUtilityFn, it creates one instance and passes the printer connection
 * to its constructor. Results come in file order, then in type order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MivaDex.PrinterUtility.PrinterUtilityFn;

namespace MivaDex.PrinterUtility
{
	#region Printer Utility Function Collector
	internal interface IPrinterUtilityFnCollector
	{
		IPrinterUtilityFn[] GetPrinterUtilityFns(string directoryPath, IPrinterConnection printerConnection);
		IPrinterUtilityFn[] GetPrinterUtilityFns(string directoryPath, IPrinterConnection printerConnection, string[] excludeFileNames);
	}

	/// <summary>
	/// Creates the utility functions of the DLLs in a folder, each handed the printer connection.
	/// </summary>
	class PrinterUtilityFnCollector : IPrinterUtilityFnCollector
	{
		public IPrinterUtilityFn[] GetPrinterUtilityFns(string directoryPath, IPrinterConnection printerConnection)
		{
			return GetPrinterUtilityFns(directoryPath, printerConnection, new string[] { });
		}

		public IPrinterUtilityFn[] GetPrinterUtilityFns(string directoryPath, IPrinterConnection printerConnection, string[] excludeFileNames)
		{
			var printerUtilityFns = new List<IPrinterUtilityFn>();
			foreach (string path in Directory.GetFiles(directoryPath, "*.dll"))
			{
				// File names match without regard to case, so helper.dll also excludes Helper.DLL.
				if (excludeFileNames.Any(name => string.Equals(name, Path.GetFileName(path), StringComparison.OrdinalIgnoreCase)))
				{
					continue;
				}

				Type[] types;
				try
				{
					// GetExportedTypes returns only public types.
					types = Assembly.LoadFrom(path).GetExportedTypes();
				}
				catch
				{
					// not an assembly, or one whose references are missing: it holds no function
					continue;
				}

				foreach (Type type in types.Where(type => type.IsClass && type.IsAbstract == false && typeof(IPrinterUtilityFn).IsAssignableFrom(type)))
				{
					// A class with no constructor taking the connection makes CreateInstance throw
					// MissingMethodException; nothing here catches it, so the whole call fails.
					printerUtilityFns.Add((IPrinterUtilityFn)Activator.CreateInstance(type, printerConnection));
				}
			}
			return printerUtilityFns.ToArray();
		}
	}
	#endregion
}
