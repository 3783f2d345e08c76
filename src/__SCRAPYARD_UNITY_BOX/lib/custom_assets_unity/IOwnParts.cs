public interface IOwnParts
{
}
