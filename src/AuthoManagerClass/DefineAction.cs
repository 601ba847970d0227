/*
 * Holds a name, index and children string, all set by the constructor and open as public fields.
 */
using System;

using Calleno.OpenCNC;
using Calleno.MMICommon;


namespace Calleno.MMICommon.AuthoManagerClass
{
	public class DefineAction
	{
		public string Name = "";
		public string Index = "";
		public string Children = "";
		
		public DefineAction(string name, string index, string children)
		{
			Name		= name;
			Index		= index;
			Children	= children;
		}
	}
}
