// Stand-in for the DevExpress XPO mapping attributes (DevExpress.Xpo, which no registry serves):
// they tell the SQLite object layer which classes and properties it stores and how.
using System;

namespace DevExpress.Xpo
{
    /// <summary>A class with no table (its properties go to its subclasses' tables), or a property not stored.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = false)]
    public sealed class NonPersistentAttribute : Attribute
    {
    }

    /// <summary>Stores a property with a non-public setter, or names the column (property) or table (class).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = false)]
    public sealed class PersistentAttribute : Attribute
    {
        public PersistentAttribute()
        {
        }

        public PersistentAttribute(string mapTo) => MapTo = mapTo;

        /// <summary>Column or table name; null keeps the member or class name.</summary>
        public string MapTo { get; private set; }
    }

    /// <summary>Whether Delete only marks the row (GCRecord set, the default) or removes it.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class DeferredDeletionAttribute : Attribute
    {
        public DeferredDeletionAttribute(bool enabled) => Enabled = enabled;

        public bool Enabled { get; private set; }
    }

    /// <summary>Where a persistent subclass keeps its own properties.</summary>
    public enum MapInheritanceType
    {
        /// <summary>A table named after the subclass, joined to the parent's row by OID.</summary>
        OwnTable,
        /// <summary>Extra columns in the table of the persistent parent class.</summary>
        ParentTable
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class MapInheritanceAttribute : Attribute
    {
        public MapInheritanceAttribute(MapInheritanceType mapType) => MapType = mapType;

        public MapInheritanceType MapType { get; private set; }
    }

    /// <summary>Length of a string column (SQLite does not enforce it).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SizeAttribute : Attribute
    {
        public SizeAttribute(int size) => Size = size;

        public int Size { get; private set; }
    }

    /// <summary>An index on the column (and the named ones); with Unique a duplicate fails with ConstraintViolationException.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IndexedAttribute : Attribute
    {
        public IndexedAttribute(params string[] additionalFields) => AdditionalFields = additionalFields ?? new string[0];

        public string[] AdditionalFields { get; private set; }

        public bool Unique { get; set; }
    }

    /// <summary>Names the relation a reference property belongs to; the column is the reference itself.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AssociationAttribute : Attribute
    {
        public AssociationAttribute(string name) => Name = name;

        public string Name { get; private set; }
    }

    /// <summary>Caption of a property, as System.ComponentModel reads it.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class DisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
    {
        public DisplayNameAttribute(string displayName)
            : base(displayName)
        {
        }
    }
}
