/*
 * Wraps an entity as an active filter, showing its Id and Name read-only and letting callers check
 * whether a given entity is the wrapped one.
 */
using System;

namespace UserManager.ViewModel
{
    public class ActiveFilterViewModel : ViewModelBase
    {
        private Model.EntityBase _entity;
        public string Id
        {
            get { return _entity.Id; }
        }
        public string Name
        {
            get { return _entity.Name; }
        }
        public ActiveFilterViewModel(Model.EntityBase entity)
        {
            _entity = entity;
        }

        /// <summary>
        /// Returns false for null; otherwise it asks the passed entity's own Equals to compare
        /// itself with the wrapped one.
        /// </summary>
        public bool Equals(Model.EntityBase obj)
        {
            if (obj != null)
                return obj.Equals(_entity);
            return false;
        }

    }
}
