/*
 * Copies machine skill DTO fields into an editable model and back, adding a German label for the
 * automation mode. ToDto rejects a missing name or a skill group id of -1.
 */
using Torvilix.Connectivity.Common.Timing;
using Torvilix.ErpLight.Client.EditModels.Base;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Client.EditModels
{
    public class MachineSkillEditModel : EditModelBase<MachineSkillDto>
    {
        private long Id { get; init; } = -1;
        public string? Name { get; set; }
        /// <summary>
        /// A new model starts in "manual" mode. FromDto replaces this with the stored mode string
        /// unchanged.
        /// </summary>
        public string MachineSkillMode { get; set; } = "manual";
        /// <summary>
        /// Only the three exact lowercase keys get labels. Any other string, including a different
        /// casing, shows "[Ungültig]" while the raw value is still sent by ToDto.
        /// </summary>
        public string MachineSkillModeDisplayString => MachineSkillMode switch
        {
            "manual" => "Manuell",
            "semiautomated" => "Halb-Automatisiert",
            "fullyautomated" => "Automatisiert",
            _ => "[Ungültig]"
        };
        public long SkillGroupId { get; set; }
        public string? ExternalId { get; set; }
        public bool Default { get; private set; }

        /// <summary>
        /// SkillGroupId becomes -1 for either value passed, so the skill cannot be saved until a
        /// group is set again.
        /// </summary>
        public void SetDefault(bool value)
        {
            SkillGroupId = -1;
            Default = value;
        }

        public static MachineSkillEditModel FromDto(MachineSkillDto machineSkill)
        {
            return new MachineSkillEditModel
            {
                Id = machineSkill.Id,
                Name = machineSkill.Name,
                Default = machineSkill.Default,
                SkillGroupId = machineSkill.SkillGroupId,
                ExternalId = machineSkill.ExternalId,
                MachineSkillMode = machineSkill.MachineSkillMode
            };
        }

        public override MachineSkillDto ToDto()
        {
            // This check catches the -1 written by SetDefault as well as a missing name.
            if (Name == null || SkillGroupId == -1)
            {
                throw new Exception("invalid data");
            }

            return new MachineSkillDto(Id, Name, SkillGroupId, Default, ExternalId, MachineSkillMode);
        }
    }
}
