// Stand-in for the program's table of hidden strings. The original build kept these strings out of
// a reader's sight; they are not recovered here and no decoder is written. GetStr returns the id as
// text, so every save key stays distinct, and titles and descriptions built from it show the ids.
namespace App
{
    static class StringTable
    {
        public static string GetStr(int id)
        {
            return id.ToString();
        }
    }
}
