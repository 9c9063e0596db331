// Stand-in for the UniClipboard plugin: a clipboard that is always empty.
public class UniClipboard
{
    public interface IBoard
    {
        string GetText();
    }

    private class EmptyBoard : IBoard
    {
        public string GetText()
        {
            return string.Empty;
        }
    }

    public static readonly IBoard board = new EmptyBoard();
}
