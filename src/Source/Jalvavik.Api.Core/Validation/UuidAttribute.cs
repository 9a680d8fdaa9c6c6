/*
 * Accepts a value only if its string form parses as a Guid, so null fails.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalvavik.Api.Core.Validation
{
    public class UuidAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return System.Guid.TryParse(value?.ToString(), out _);
        }
    }
}
