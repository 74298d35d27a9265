/*
 * Converts a FileNameSeparator to its character: Underscore gives '_' and Dash gives '-'. Any
 * other value throws ArgumentOutOfRangeException.
 */
using Brateria.Dossiers.Domain.Entities;
using System;

namespace Brateria.Dossiers.Extensions;

public static class FileNameSeparatorExtensions
{
    public static char ToChar(this FileNameSeparator d) => d switch
    {
        FileNameSeparator.Underscore => '_',
        FileNameSeparator.Dash => '-',
        _ => throw new ArgumentOutOfRangeException(nameof(d))
    };
}
