/*
 * Converts one master-data entry from the settings API, made of system and active flags, a key and
 * a text value, into a MasterdataViewModel. It throws RequiredPropertyIsNullException naming the
 * first missing field, checked in the order IsSystem, IsActive, Key, Value. Only after all four
 * pass is the view model built and returned as a completed ValueTask.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Settings.ViewModels;
using Brateria.Settings.Contracts.V1.Masterdata.Dto;

namespace Brateria.DossierManager.Portal.Core.Settings.Creators
{
    [ScopedLifetime]
    internal sealed class MasterdataCreator : ICreator<GetMasterdataResponseDto, MasterdataViewModel>
    {
        public ValueTask<MasterdataViewModel> CreateAsync(GetMasterdataResponseDto source)
        {
            if (!source.IsSystem.HasValue)
                throw new RequiredPropertyIsNullException(nameof(source.IsSystem));

            if (!source.IsActive.HasValue)
                throw new RequiredPropertyIsNullException(nameof(source.IsActive));

            if (!source.Key.HasValue)
                throw new RequiredPropertyIsNullException(nameof(source.Key));

            // Value is a reference type, so it is tested against null instead of HasValue.
            if (source.Value == null)
                throw new RequiredPropertyIsNullException(nameof(source.Value));

            var vm = new MasterdataViewModel()
            {
                IsSystem = source.IsSystem.Value,
                IsActive = source.IsActive.Value,
                Key = source.Key.Value,
                Value = source.Value
            };

            return ValueTask.FromResult(vm);
        }
    }
}
