/*
 * Enumerations shared by the GUI code: login and access levels, kinds of controls, a three-state
 * value, door error codes and kinds of parameter values.
 */
using System;
using System.Collections.Generic;

namespace MDC4_GUI
{
    public enum LoginLevel
    {
        LOG_IN = 0,
        READ_ONLY = 1,
        CUSTOMER = 5,
        SERVICE = 10,
        FACTORY = 15,
        SUPER = 31
    }

    /// <summary>
    /// Each Random level sits one below its Full level, and the Full levels, ReadOnly and Super use
    /// the same numbers as the matching LoginLevel members.
    /// </summary>
    public enum eAccessLevel
    {
        None = 0,
        ReadOnly = 1,
        CustomerRandom = 4,
        CustomerFull = 5,
        ServiceRandom = 9,
        ServiceFull =10,
        FactoryRandom = 14,
        FactoryFull = 15,
        Super = 31

    }
    public enum eControlTypes
    {
        NumericTextBox = 0,
        TextBox = 1,
        CheckBox = 2,
        ComboBox = 3,
        Seperator = 4,
        Header = 5,
        Command = 6,
        Comment = 7,
        NumberClear = 8    
    }

    public enum eTriState
    {
        eOff = 0,
        /// <summary>
        /// Implicit numbering makes eOn 1 and eUndefined 2.
        /// </summary>
        eOn,
        eUndefined
    }

 
    public enum eDoorErrors
    {
        None = 0,
        MemoryError = 0x4c,
        UntestedUnit = 0x5E
    }
    public enum eParameterTypes
    {
        Numeric,
        Boolean,
        List,
        String
    }
}
