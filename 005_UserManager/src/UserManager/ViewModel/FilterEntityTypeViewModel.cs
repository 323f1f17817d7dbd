/*
 * Wraps one entity type linked to a person type and holds its filter values as
 * FilterEntityViewModel children built from the type's LinkedEntities. The list stays empty until
 * ReloadFilterEntities is called. LastSelectedEntity stores the user's pick.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UserManager.Model;
using UserManager.ViewModel;

namespace UserManager.ViewModel
{
    public class FilterEntityTypeViewModel : ViewModelBase
    {
        PersonTypeEntity _personType;
        EntityBase _entityType;

        public string Id => _entityType.Id;
        public string Name => _entityType.Name;
        public List<FilterEntityViewModel> FilterEntities { get; init; } = new List<FilterEntityViewModel>();
        public FilterEntityViewModel? LastSelectedEntity { get; set; }
        
        public FilterEntityTypeViewModel(PersonTypeEntity personType, EntityBase entityType) : base()
        {
            _personType = personType;
            _entityType = entityType;
        }
        public void ReloadFilterEntities()
        {
            // Clearing first means repeated reloads replace the children instead of duplicating
            // them. Each child shares this person type and entity type.
            FilterEntities.Clear();
            foreach (var entity in _entityType.LinkedEntities)
            {
                FilterEntities.Add(new FilterEntityViewModel(_personType, _entityType, entity));
            }
        }
        public bool Equals(EntityBase? obj)
        {
            // Uses EntityBase.Equals against the wrapped type, and null gives false.
            return obj != null && obj.Equals(_entityType);
        }
    }
}
