// Stand-in for the UniClipboard plugin: a clipboard kept in memory.
public class UniClipboard
{
    public interface IBoard
    {
        void SetText(string str);
        string GetText();
    }

    private class MemoryBoard : IBoard
    {
        private string _text = string.Empty;

        public void SetText(string str)
        {
            _text = str;
        }

        public string GetText()
        {
            return _text;
        }
    }

    private static IBoard _board;

    public static IBoard board
    {
        get { return _board ?? (_board = new MemoryBoard()); }
    }
}
