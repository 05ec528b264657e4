using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace BridaRio.Models
{

    /// <summary>
    /// Represents the schedule for a single day.
    /// </summary>
    public sealed class DaySchedule : IEquatable<DaySchedule>
    {
        /// <summary>
        /// Hours may have one or two digits and run from 0 to 23; minutes must have exactly two
        /// digits. "9:05" and "23:59" pass, while "24:00" and "9:5" are rejected.
        /// </summary>
        private static readonly Regex TimeFormat = new Regex(@"^([0-1]?[0-9]|2[0-3]):[0-5][0-9]$", RegexOptions.Compiled);

        /// <summary>
        /// Gets or sets the opening time in HH:MM format (optional, null if closed).
        /// </summary>
        [JsonProperty("open")]
        public string Open
        {
            get => _open;
            set
            {
                // An empty string is stored as null, so "" and null compare as equal in Equals and
                // GetHashCode.
                if (string.IsNullOrEmpty(value))
                {
                    value = null;
                }

                // Whitespace is not trimmed, so " 09:00" throws. During deserialization this
                // ArgumentException comes out of the setter, so bad JSON time values fail the
                // whole read.
                if (value != null && !TimeFormat.IsMatch(value))
                {
                    throw new ArgumentException($"Invalid time format: {value}. Expected HH:MM", nameof(Open));
                }
                _open = value;
            }
        }
        private string _open;

        /// <summary>
        /// Gets or sets the closing time in HH:MM format (optional, null if closed).
        /// </summary>
        [JsonProperty("close")]
        public string Close
        {
            get => _close;
            set
            {
                // The same normalization as Open: an empty value becomes null before the format
                // check.
                if (string.IsNullOrEmpty(value))
                {
                    value = null;
                }

                // No check compares Close with Open, so "18:00" to "09:00" is accepted.
                if (value != null && !TimeFormat.IsMatch(value))
                {
                    throw new ArgumentException($"Invalid time format: {value}. Expected HH:MM", nameof(Close));
                }
                _close = value;
            }
        }
        private string _close;

        /// <summary>
        /// Gets or sets whether the branch is closed on this day.
        /// If true, Open and Close are typically null.
        /// </summary>
        [JsonProperty("closed")]
        public bool Closed { get; set; }

        /// <summary>
        /// Determines whether this instance equals another DaySchedule.
        /// </summary>
        public bool Equals(DaySchedule other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Times compare as strings, so "9:00" and "09:00" are not equal even though they are
            // the same time.
            return Open == other.Open
                && Close == other.Close
                && Closed == other.Closed;
        }

        /// <summary>
        /// Determines whether this instance equals another object.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as DaySchedule);
        }

        /// <summary>
        /// Gets the hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // Overflow wraps silently here by design; the fields are combined in the same order
            // that Equals compares them.
            unchecked
            {
                int hash = 17;
                // Uses the same three fields as Equals, so equal schedules always give equal
                // hashes.
                hash = hash * 23 + (Open != null ? Open.GetHashCode() : 0);
                hash = hash * 23 + (Close != null ? Close.GetHashCode() : 0);
                hash = hash * 23 + Closed.GetHashCode();
                return hash;
            }
        }
    }

    /// <summary>
    /// Represents the weekly working hours.
    /// </summary>
    public sealed class WorkingHours
    {
        /// <summary>
        /// Gets or sets monday
        /// </summary>
        [JsonProperty("monday")]
        public DaySchedule Monday { get; set; }
        
        /// <summary>
        /// Gets or sets tuesday
        /// </summary>
        [JsonProperty("tuesday")]
        public DaySchedule Tuesday { get; set; }
        
        /// <summary>
        /// Gets or sets wednesday
        /// </summary>
        [JsonProperty("wednesday")]
        public DaySchedule Wednesday { get; set; }
        
        /// <summary>
        /// Gets or sets thursday
        /// </summary>
        [JsonProperty("thursday")]
        public DaySchedule Thursday { get; set; }
        
        /// <summary>
        /// Gets or sets friday
        /// </summary>
        [JsonProperty("friday")]
        public DaySchedule Friday { get; set; }
        
        /// <summary>
        /// Gets or sets saturday
        /// </summary>
        [JsonProperty("saturday")]
        public DaySchedule Saturday { get; set; }
        
        /// <summary>
        /// Gets or sets sunday
        /// </summary>
        [JsonProperty("sunday")]
        public DaySchedule Sunday { get; set; }

        /// <summary>
        /// Validates the working hours in this instance.
        /// </summary>
        public IEnumerable<ValidationResult> Validate()
        {
            // Both arrays must stay in the same order, because index i links each day to its name.
            var days = new[] { Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday };
            var dayNames = new[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

            for (int i = 0; i < days.Length; i++)
            {
                var day = days[i];
                // A missing day (null) or a day marked Closed is not checked; Closed being true
                // with times set is also accepted.
                if (day != null && !day.Closed)
                {
                    // The whitespace check is a safeguard; the setters already turn empty strings
                    // into null and reject whitespace-only text.
                    if (string.IsNullOrWhiteSpace(day.Open) || string.IsNullOrWhiteSpace(day.Close))
                    {
                        // The results are produced lazily, so nothing is checked until the caller
                        // enumerates them, and every failing day adds its own result.
                        yield return new ValidationResult($"{dayNames[i]} must have both open and close times if not closed", new[] { dayNames[i] });
                    }
                }
            }
        }
    }
}
