// Stand-in for the host menu program that loads this tool. It takes the tool's calls, whose
// member names are hidden, and keeps the last ones; nothing else.
using System.Dynamic;

namespace Obsalin
{
    public class FrmMenu : DynamicObject
    {
        public string LastMember;
        public object[] LastArgs;

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            LastMember = binder.Name;
            LastArgs = args;
            result = null;
            return true;
        }
    }
}
