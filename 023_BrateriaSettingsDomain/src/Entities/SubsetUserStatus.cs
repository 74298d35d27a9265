/*
 * Subset user status: Masterdata with no members of its own.
 */
namespace Brateria.Settings.Domain.Entities;

public class SubsetUserStatus : Masterdata;
