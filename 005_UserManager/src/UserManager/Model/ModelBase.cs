/*
 * Base for models: LastError starts empty, and only derived classes can set it.
 */
namespace UserManager.Model
{
    public class ModelBase
    {
        public string LastError { get; protected set; } = "";
    }
}
