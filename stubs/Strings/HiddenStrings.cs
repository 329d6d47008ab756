// Stand-in for the helpers that hide the tool's own strings (Module1.SERT, a15.da13.s).
// They give back the text as given and decode nothing.
public static class Module1
{
    public static string SERT(string text, int key) => text;
}

namespace a15
{
    public static class da13
    {
        public static string s(string text) => text;
    }
}
