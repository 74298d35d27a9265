/*
 * Pairs an inventory list field with the header text shown for it.
 */
using Brateria.Dossiers.Contracts.V1.Inventory.Enums;

namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
public sealed record InventoryListColumnDefEntry(InventoryListField PropertyName, string HeaderName);
