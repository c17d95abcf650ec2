namespace VBS2EXECommandLine.My {
	using Microsoft.VisualBasic;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Resources;


	[EditorBrowsable(EditorBrowsableState.Never)]
	[GeneratedCode("MyTemplate", "10.0.0.0")    ]
	class MyApplication : Microsoft.VisualBasic.ApplicationServices.ConsoleApplicationBase 
    {
		
		
		public MyApplication()
        {
		}
		
		
	}
	
}
