using System;

namespace System.Reflection {
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    internal class AssemblyFileVersionAttribute : Attribute {
        public AssemblyFileVersionAttribute(string version)
        {
            if(version == null)
                throw new ArgumentNullException("version");
            Version = version;
        }
        public string Version { get; private set; }
    }
}
