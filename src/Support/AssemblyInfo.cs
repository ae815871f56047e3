using System;

namespace Support { internal class AssemblyInfoAttribute : Attribute { public AssemblyInfoAttribute(string str) { } } }
