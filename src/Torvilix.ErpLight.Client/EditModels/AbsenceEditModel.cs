/*
 * Holds the editable state of one absence form, which stands for either a resource absence or a
 * public holiday depending on PublicHoliday. The constructor is private, so instances come only
 * from Create or the two FromDto overloads. The editor fills the nullable fields, and the caller
 * then picks the conversion method that matches the flag.
 */
using Torvilix.ErpLight.Dto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torvilix.ErpLight.Client.EditModels
{
    public class AbsenceEditModel
    {
        /// <summary>
        /// Create leaves Id at -1, while FromDto copies the stored Id.
        /// </summary>
        public long Id { get; init; } = -1;
        public IEnumerable<long> ResourceIds { get; set; } = [];

        private AbsenceEditModel()
        {
        }

        public string? Description { get; set; }

        public DateTimeOffset? Start { get; set; }
        public DateTimeOffset? End { get; set; }

        public bool AllDay { get; set; }

        public bool PublicHoliday { get; set; }

        public static AbsenceEditModel Create()
        {
            return new AbsenceEditModel();
        }

        public ResourceAbsenceDto ToResourceAbsenceDto()
        {
            // Callers must branch on PublicHoliday before converting, because the mismatched
            // method throws.
            if (PublicHoliday) throw new InvalidOperationException();

            // These stay nullable while the form is being edited, and all three must be set before
            // converting.
            if (Start is null || End is null || Description is null)
            {
                throw new Exception("invalid data");
            }

            // ToList takes a snapshot of the selected resource ids at conversion time.
            return new ResourceAbsenceDto(Id, Description, Start.Value, End.Value, AllDay, ResourceIds.ToList());
        }

        public PublicHolidayDto ToPublicHolidayDto()
        {
            if (!PublicHoliday) throw new InvalidOperationException();

            if (Start is null || End is null || Description is null)
            {
                throw new Exception("invalid data");
            }

            return new PublicHolidayDto(Id, Description, Start.Value, End.Value, AllDay);
        }

        public static AbsenceEditModel FromDto(ResourceAbsenceDto absence)
        {
            return new AbsenceEditModel
            {
                Id = absence.Id,
                Description = absence.Description,
                Start = absence.Start,
                End = absence.End,
                AllDay = absence.AllDay,
                PublicHoliday = false,
                ResourceIds = absence.ResourceIds
            };
        }

        /// <summary>
        /// A public holiday carries no resources, so the model gets an empty id list and
        /// ToPublicHolidayDto drops it anyway.
        /// </summary>
        public static AbsenceEditModel FromDto(PublicHolidayDto absence)
        {
            return new AbsenceEditModel
            {
                Id = absence.Id,
                Description = absence.Description,
                Start = absence.Start,
                End = absence.End,
                AllDay = absence.AllDay,
                PublicHoliday = true,
                ResourceIds = []
            };
        }
    }
}
