/*
 * One filter value under an entity type for a person type. It searches with its own entity only
 * when the caller's selections match the types it was built with.
 */
using System;
using UserManager.Model;
using UserManager.ViewModel;

namespace UserManager.ViewModel
{
    public class FilterEntityViewModel : ViewModelBase
    {
        PersonTypeEntity _personType;
        EntityBase _entityType;
        EntityBase _entity;

        public FilterEntityViewModel(PersonTypeEntity personType, EntityBase entityType, EntityBase entity) : base()
        {
            _personType = personType;
            _entityType = entityType;
            _entity = entity;
        }
        public string Id => _entity.Id;
        public string Name => _entity.Name;

        public LRResult? PerformSearch(PersonTypeViewModel selectedPersonType, FilterEntityTypeViewModel selectedEntityType, ActiveFilterViewModel activeEntity) 
        {
            LRResult? Result = null;
            // If any argument is null, or the selected person type or entity type is not this
            // entity's own, null is returned and the server is not called. Otherwise the active
            // filter's Id is passed to the server search.
            if (selectedPersonType != null && selectedEntityType != null && activeEntity != null
                && selectedPersonType.Equals(_personType) && selectedEntityType.Equals(_entityType))
                Result = LiveRegisterDb.Server.PerformSearch(_personType, _entityType, _entity, activeEntity.Id);

            return Result;
        }
    }
}
