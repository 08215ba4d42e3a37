/*
 * Trace sink whose WriteLine accepts a message and discards it.
 */
namespace Renvaren.Net
{
    class DebugTrace
    {
        public static void WriteLine(string s)
        {
        }
    }
}
