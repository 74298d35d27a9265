using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums;
using Brateria.Files.Helpers;

namespace Brateria.Tests.Files;

/// <summary>
/// The exported file's name: the portal's defaults without a stored setting, and otherwise the chosen
/// parts in their fixed order with the chosen separator, keeping the original extension.
/// </summary>
public sealed class ExportFileNameRuleTests
{
    [Fact]
    public void Without_a_setting_the_name_is_number_id_and_file_name_joined_by_underscores()
    {
        Assert.Equal(Path.Combine("Origineel", "4_12_brief.pdf"), ExportFileNameBuilder.Build("Origineel", null, 4, 12, "brief.pdf"));
    }

    [Fact]
    public void Chosen_parts_keep_the_order_prefix_number_id_name_suffix_whatever_the_flags_order()
    {
        var setting = new GetExportFileNameSettingResponseDto
        {
            Separator = '-',
            PartsMapping = FileNameParts.Suffix | FileNameParts.FileName | FileNameParts.Prefix,
            Prefix = "WOO",
            Suffix = "def"
        };

        Assert.Equal(Path.Combine("x", "WOO-brief-def.msg"), ExportFileNameBuilder.Build("x", setting, 4, 12, "brief.msg"));
    }
}
