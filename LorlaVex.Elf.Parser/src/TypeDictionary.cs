using System;
using System.Collections.Generic;
using LorlaVex.Elf.DataModel;


namespace LorlaVex.Elf.Parser
{
    /// <summary>
    /// The DIE Parser evaluates the relationships between type and variable 
    /// definitions.  It populates the type dictionary so that references
    /// to data types can be evaluated.
    /// 
    /// Type definitions are the lowest level of definition.  Something of type 
    /// TypeDefinition may either be a pointer, typedef, unsigned int, signed int, or 
    /// an instance of undefined type; in these cases the type of the indidual elements
    /// is ambiguous.
    /// 
    /// A struct, union, enum, or subroutine are known more concretely.
    /// 
    /// Variables are declarations that represent the instatiation of a type.  They represent 
    /// individual memory locations
    /// 
    /// </summary>
    public class TypeDictionary
    {
        /// <summary>
        /// Each kind has its own table, so one name can appear in several tables without clashing.
        /// Keys use the default comparer, so lookups are case-sensitive and exact.
        /// </summary>
        public Dictionary<string, TypeDefinition> TypeDefs = new Dictionary<string, TypeDefinition>();
        public Dictionary<string, Enumeration> Enums = new Dictionary<string, Enumeration>();
        public Dictionary<string, Struct> Structs = new Dictionary<string, Struct>();
        public Dictionary<string, Union> Unions = new Dictionary<string, Union>();
        public Dictionary<string, Subroutine> Subroutines = new Dictionary<string, Subroutine>();
    }
}
