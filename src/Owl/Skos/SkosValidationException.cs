/*
 * Exception that SkosValidator throws, with a message, when column mappings or SKOS ID values
 * break its rules.
 */
using System;

namespace MELNORA.Owl.Skos
{
    public class SkosValidationException : Exception
    {
        public SkosValidationException()
        {
            
        }

        public SkosValidationException(string text) : base(text)
        {

        }

    }
}
