/*
 * Entity list whose ById returns the first case-insensitive Id match, or null.
 */
namespace UserManager.Model
{
    public class LREntityList<T> : List<T> where T : EntityBase
    {
        public T? ById(string id)
        {
            return Find(e => e.Id.Equals(id, StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
