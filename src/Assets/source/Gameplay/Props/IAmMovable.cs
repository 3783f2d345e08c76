/// <summary>
/// Objects that can hand out the PropHandle of the prop they show.
/// </summary>
public interface IAmMovable
{
    PropHandle GetHandle();
}
