/*
 * Names the two directions a move can take: Up or Down.
 */
namespace gartaVia.Resource
{
    public enum MoveDirection
    {
        Up,
        Down
    }
}
