namespace VBS2EXECommandLine.My {
	using Microsoft.VisualBasic;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Resources;


	[EditorBrowsable(EditorBrowsableState.Never)    ]
	[GeneratedCode("MyTemplate", "10.0.0.0")    ]
	class MyComputer : Microsoft.VisualBasic.Devices.Computer
    {

        [DebuggerHidden(), EditorBrowsable(EditorBrowsableState.Never)]
        public MyComputer()
        {
		}
		
		
	}
}
