/*
 * Dossier states with a Dutch Description and a Color for display. Values are implicit from 0, so
 * New is the default value.
 */
using System.ComponentModel;
using Brateria.DossierManager.Portal.Core.Attributes;

namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

public enum DossierState
{
    [Description("Nieuw")]
    [Color("blue")]
    New,
    [Description("In bewerking")]
    [Color("orange")]
    Processing,
    [Description("Concept")]
    [Color("gray")]
    Concept,
    [Description("Afgerond")]
    [Color("green")]
    Finished,
    [Description("Bezwaartermijn")]
    [Color("red")]
    Objecting,
    [Description("Beroepstermijn")]
    [Color("pink")]
    Appealing
}
