using System;

namespace PetReader_SW
{
    /// <summary>
    /// Interface to be implemented by controls usable for variables.
    /// </summary>
    public interface IVariableControl
    {
        string Text { get; set; }

        string Value { get; set; }

        bool Bold { get; set; }

        bool Error { get; set; }

        event EventHandler ValueChanged;
    }
}
