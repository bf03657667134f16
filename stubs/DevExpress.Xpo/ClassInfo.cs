// Stand-in for DevExpress XPO's class metadata (DevExpress.Xpo, which no registry serves): which
// classes are stored, in which table, with a column per persistent property.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace DevExpress.Xpo
{
    /// <summary>
    /// How one persistent class is stored. The root class (no persistent parent) has the table
    /// with OID, OptimisticLockField, GCRecord and ObjectType; a subclass adds columns to its own
    /// table (joined by OID) or, with MapInheritance(ParentTable), to its parent's table.
    /// </summary>
    internal sealed class ClassInfo
    {
        private static readonly ConcurrentDictionary<Type, ClassInfo> cache = new ConcurrentDictionary<Type, ClassInfo>();
        private static readonly ConcurrentDictionary<string, Type> typeNames = new ConcurrentDictionary<string, Type>();

        public readonly Type Type;
        public readonly ClassInfo Base;
        public readonly ClassInfo Root;
        public readonly string Table;
        public readonly bool Deferred;
        /// <summary>Members this class adds; Members holds the inherited ones too.</summary>
        public readonly List<Member> Declared = new List<Member>();
        public readonly List<Member> Members;
        /// <summary>Tables holding a row of this class, root first.</summary>
        public readonly List<string> Tables;

        private ClassInfo(Type type)
        {
            Type = type;
            for (Type t = type.BaseType; t != null && !IsLibraryType(t); t = t.BaseType)
            {
                if (IsPersistent(t))
                {
                    Base = Get(t);
                    break;
                }
            }
            Root = Base == null ? this : Base.Root;
            MapInheritanceAttribute map = type.GetCustomAttribute<MapInheritanceAttribute>(false);
            PersistentAttribute named = type.GetCustomAttribute<PersistentAttribute>(false);
            Table = Base != null && map != null && map.MapType == MapInheritanceType.ParentTable
                ? Base.Table
                : (named != null && named.MapTo != null ? named.MapTo : type.Name);
            DeferredDeletionAttribute deferred = type.GetCustomAttribute<DeferredDeletionAttribute>(true);
            Deferred = deferred == null || deferred.Enabled;

            HashSet<string> names = new HashSet<string>(Base == null ? new string[0] : Base.Members.Select(m => m.Prop.Name));
            // This class and the non-persistent classes between it and its persistent parent.
            for (Type t = type; t != null && !IsLibraryType(t) && (Base == null || t != Base.Type); t = t.BaseType)
            {
                foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    Member m = Member.For(p, Table);
                    if (m != null && names.Add(p.Name))
                    {
                        Declared.Add(m);
                    }
                }
            }
            Members = (Base == null ? new List<Member>() : new List<Member>(Base.Members)).Concat(Declared).ToList();
            Tables = (Base == null ? new List<string>() : new List<string>(Base.Tables)).Concat(new[] { Table }).Distinct().ToList();
        }

        public static ClassInfo Get(Type type)
        {
            if (!IsPersistent(type))
            {
                throw new ArgumentException(type.FullName + " is not a persistent class (an XPBaseObject subclass without [NonPersistent]).");
            }
            return cache.GetOrAdd(type, t => new ClassInfo(t));
        }

        public static IEnumerable<ClassInfo> Known => cache.Values;

        public static bool IsPersistent(Type type)
        {
            return type.IsClass && !type.ContainsGenericParameters && typeof(XPBaseObject).IsAssignableFrom(type) && !IsLibraryType(type)
                   && !type.IsDefined(typeof(NonPersistentAttribute), false);
        }

        private static bool IsLibraryType(Type type) => type.Assembly == typeof(XPBaseObject).Assembly || type == typeof(object);

        /// <summary>Stored in ObjectType, so a row comes back as the class that wrote it.</summary>
        public string TypeName => Type.FullName + ", " + Type.Assembly.GetName().Name;

        public static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // ObjectType is read as an assembly-qualified type name or, failing that, as a type
            // name looked up in every loaded assembly. XPO itself stores an integer key into its
            // XPObjectType table in that column instead.
            return typeNames.GetOrAdd(name, n => Type.GetType(n, false)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(n.Split(',')[0].Trim(), false)).FirstOrDefault(t => t != null));
        }

        /// <summary>Current values of the members, in Members order.</summary>
        public object[] Values(XPBaseObject o) => Members.Select(m => m.Get(o)).ToArray();
    }

    /// <summary>One persistent property and its column.</summary>
    internal sealed class Member
    {
        public PropertyInfo Prop;
        public string Column;
        public string Table;
        /// <summary>Property type without Nullable.</summary>
        public Type Type;
        public bool IsRef;
        public IndexedAttribute Index;
        private Func<object, object> getter;
        private Action<object, object> setter;

        public static Member For(PropertyInfo p, string table)
        {
            MethodInfo get = p.GetGetMethod(true), set = p.GetSetMethod(true);
            if (get == null || set == null || get.IsStatic || p.GetIndexParameters().Length > 0
                || p.IsDefined(typeof(NonPersistentAttribute), true))
            {
                return null;
            }
            PersistentAttribute persistent = p.GetCustomAttribute<PersistentAttribute>(true);
            if (persistent == null && (!get.IsPublic || !set.IsPublic))
            {
                return null;
            }
            Type type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
            bool isRef = ClassInfo.IsPersistent(type);
            if (!isRef && SqlType(type) == null)
            {
                return null; // interfaces, Type, collections ... have no column
            }
            ParameterExpression o = Expression.Parameter(typeof(object)), v = Expression.Parameter(typeof(object));
            MemberExpression property = Expression.Property(Expression.Convert(o, p.DeclaringType), p);
            return new Member
            {
                getter = Expression.Lambda<Func<object, object>>(Expression.Convert(property, typeof(object)), o).Compile(),
                setter = Expression.Lambda<Action<object, object>>(Expression.Assign(property, Expression.Convert(v, p.PropertyType)), o, v).Compile(),
                Prop = p,
                Column = persistent != null && persistent.MapTo != null ? persistent.MapTo : p.Name,
                Table = table,
                Type = type,
                IsRef = isRef,
                Index = p.GetCustomAttribute<IndexedAttribute>(true)
            };
        }

        public ClassInfo RefInfo => ClassInfo.Get(Type);

        public string Sql => IsRef ? "INTEGER" : SqlType(Type);

        public object Get(XPBaseObject o) => getter(o);

        public void Set(XPBaseObject o, object value) => setter(o, value);

        /// <summary>
        /// Property types that are not enums and are missing from this table get no column, because
        /// Member.For returns null for them. Examples are char, sbyte, the unsigned integers and
        /// TimeSpan. XPO stores all of these types.
        /// </summary>
        private static readonly Dictionary<Type, string> sqlTypes = new Dictionary<Type, string>
        {
            { typeof(bool), "INTEGER" }, { typeof(byte), "INTEGER" }, { typeof(short), "INTEGER" }, { typeof(int), "INTEGER" },
            { typeof(long), "INTEGER" }, { typeof(double), "REAL" }, { typeof(float), "REAL" }, { typeof(decimal), "NUMERIC" },
            { typeof(string), "TEXT" }, { typeof(DateTime), "TEXT" }, { typeof(byte[]), "BLOB" }, { typeof(Guid), "BLOB" }
        };

        private static string SqlType(Type t)
        {
            string sql;
            return t.IsEnum ? "INTEGER" : sqlTypes.TryGetValue(t, out sql) ? sql : null;
        }

        /// <summary>A value read from SQLite (long, double, string, byte[] or null) as the property's type.</summary>
        public object FromDb(object raw)
        {
            Type declared = Prop.PropertyType;
            string s = raw as string;
            CultureInfo inv = CultureInfo.InvariantCulture;
            return raw == null ? (declared.IsValueType && Nullable.GetUnderlyingType(declared) == null ? Activator.CreateInstance(declared) : null)
                : Type.IsEnum ? (s != null ? Enum.Parse(Type, s) : Enum.ToObject(Type, Convert.ToInt64(raw, inv)))
                : Type == typeof(bool) ? (s != null ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToDouble(raw, inv) != 0)
                // Text as Microsoft.Data.Sqlite writes it; a number is a Julian day.
                : Type == typeof(DateTime) ? (s != null ? DateTime.Parse(s, inv) : new DateTime(1, 1, 1).AddDays(Convert.ToDouble(raw, inv) - 1721425.5))
                : Type == typeof(Guid) ? (s != null ? Guid.Parse(s) : new Guid((byte[])raw))
                : Type == typeof(byte[]) ? (s != null ? System.Text.Encoding.UTF8.GetBytes(s) : raw)
                : Convert.ChangeType(raw, Type, inv);
        }
    }
}
