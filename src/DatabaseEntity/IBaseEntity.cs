/*
 * Empty marker interface implemented by the table entity classes.
 */
namespace DatabaseEntity
{
    public interface IBaseEntity
    {
    }
}
