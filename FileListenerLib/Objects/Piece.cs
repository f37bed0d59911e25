/*
 * Holds only a piece id; the name argument is dropped.
 */
namespace FileListenerLib.Objects
{
    public class Piece
    {
        public string _id { get; }

        public Piece(string id, string name)
        {
            _id = id;
        }
    }
}
