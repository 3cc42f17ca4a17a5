/*
 * Holds a validation outcome together with its list of errors.
 */
using Braremex.Domain.Common;
using System.Collections.Generic;

namespace Braremex.Domain
{
    public class ValidationResult
    {
        public ValidationResultOutcomes Outcome { get; set; }

        public List<ValidationError> Errors { get; set; }
    }
}
