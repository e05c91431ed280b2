/*
 * Keeps one SQLite connection for the library database, and Open must run before any other method
 * because every command is built on that connection. Open creates any missing tables, reads each
 * attribute with its domain values, and hands them to PatchAttributesCache.
 * AddPatchAttributeInstance then looks up and extends that cache as it writes, which keeps the
 * cached attributes and the stored rows matching. Each tag row either points at a shared domain
 * value or carries its own text, and it also stores a NumericValue column for search filters.
 * CollectStatistics reads the patch rows to count files by extension.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using UniversalPatchFinder.model;
using UniversalPatchFinder.Utils;
using UniversalPatchFinder.Wait;
using UPFPlugin;

namespace UniversalPatchFinder.Database
{
    /// <summary>
    /// The library database: libraries, their patches and the patches' tags. The attributes and
    /// their domain values are kept in PatchAttributesCache.
    /// </summary>
    public class LibrariesDb
    {
        /// <summary>
        /// The one shared instance; its connection stays unset until Open is called.
        /// </summary>
        private static LibrariesDb instance = new LibrariesDb();
        public static LibrariesDb Instance { get { return instance; } }

        /// <summary>
        /// Value holds a tag's text, NumericValue its number: dates as file times, booleans as 0/1.
        /// </summary>
        private const string Schema =
            "CREATE TABLE IF NOT EXISTS Library (Id INTEGER PRIMARY KEY, Name TEXT);" +
            "CREATE TABLE IF NOT EXISTS LibraryPatch (Id INTEGER PRIMARY KEY, LibraryId INTEGER, Path TEXT);" +
            "CREATE TABLE IF NOT EXISTS PatchAttribute (Id INTEGER PRIMARY KEY, Name TEXT UNIQUE, Type INTEGER, UseDomainValues INTEGER);" +
            "CREATE TABLE IF NOT EXISTS PatchAttributeDomainValue (Id INTEGER PRIMARY KEY, AttributeId INTEGER, Value TEXT, NumericValue NUMERIC);" +
            "CREATE TABLE IF NOT EXISTS PatchAttributeInstance (Id INTEGER PRIMARY KEY, PatchId INTEGER, AttributeId INTEGER, DomainValueId INTEGER, Value TEXT, NumericValue NUMERIC);";

        private SQLiteConnection connection;

        /// <summary>
        /// Opens the database file, creating it and its tables when missing, and loads the attributes.
        /// </summary>
        public void Open(string filename)
        {
            connection = new SQLiteConnection("Data Source=" + filename);
            connection.Open();
            // Every statement uses CREATE TABLE IF NOT EXISTS, so opening an existing database
            // keeps its rows and only adds tables it lacks.
            Command(Schema).ExecuteNonQuery();

            List<PatchAttribute> attributes = new List<PatchAttribute>();
            // Attributes are read sorted by name without regard to case, and in that order they go
            // into the collection built at the end of Open.
            using (SQLiteDataReader reader = Command("SELECT Id, Name, Type, UseDomainValues FROM PatchAttribute ORDER BY Name COLLATE NOCASE").ExecuteReader())
            {
                while (reader.Read())
                {
                    PatchAttribute attribute = new PatchAttribute();
                    attribute.Id = reader.GetInt64(0);
                    attribute.Name = reader.GetString(1);
                    // The column holds the enum's integer. Alias names share values, so an
                    // attribute made as INTEGER is stored as 1 and reads back as INT.
                    attribute.Type = (AttributeType)reader.GetInt32(2);
                    // Stored as 0 or 1 when written below; any nonzero value reads as true.
                    attribute.UseDomainValues = reader.GetInt64(3) != 0;
                    attributes.Add(attribute);
                }
            }
            // A second pass runs one query per attribute, after the attribute reader above has
            // been disposed. Only Id and Value are read; the stored NumericValue is not loaded.
            foreach (PatchAttribute attribute in attributes)
            {
                using (SQLiteDataReader reader = Command("SELECT Id, Value FROM PatchAttributeDomainValue WHERE AttributeId = @p0", attribute.Id).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        PatchAttributeDomainValue domainValue = new PatchAttributeDomainValue();
                        domainValue.Attribute = attribute;
                        domainValue.Id = reader.GetInt64(0);
                        domainValue.Value = reader.GetString(1);
                        attribute.DomainValues.Add(domainValue);
                    }
                }
            }
            // Replaces the cache's whole collection, so calling Open again reloads the attributes
            // instead of adding to them.
            PatchAttributesCache.Instance.PatchAttributes = new OrderedPatchAttributeCollection(attributes);
        }

        private SQLiteCommand Command(string sql, params object[] values)
        {
            SQLiteCommand command = new SQLiteCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            return command;
        }

        /// <summary>
        /// The number that search filters compare: dates as file times, booleans as 0/1.
        /// </summary>
        private static object NumericValue(TypedEntity entity)
        {
            PatchAttributeInstance patchAttributeInstance = entity as PatchAttributeInstance;
            if (patchAttributeInstance != null && patchAttributeInstance.DateValue.HasValue)
                return patchAttributeInstance.DateValue.Value.ToFileTimeUtc();
            if (patchAttributeInstance != null && patchAttributeInstance.BoolValue.HasValue)
                return patchAttributeInstance.BoolValue.Value ? 1 : 0;
            if (entity.FloatValue.HasValue)
                return entity.FloatValue.Value;
            if (entity.IntValue.HasValue)
                return entity.IntValue.Value;
            return DBNull.Value;
        }

        /// <summary>
        /// Stores the tag on the patch and adds it to the patch's tags. The attribute is found by
        /// name, or made with the given type; a domain value is found by its text, or made.
        /// </summary>
        public PatchAttributeInstance AddPatchAttributeInstance(LibraryPatch patch, string attributeName, string value, AttributeType type, bool useDomainValues)
        {
            // An attribute found by name keeps its stored type and domain-value setting; type and
            // useDomainValues only take effect when the attribute is created here.
            PatchAttribute attribute = PatchAttributesCache.Instance.GetPatchAttributeByName(attributeName);
            if (attribute == null)
            {
                attribute = new PatchAttribute();
                attribute.Name = attributeName;
                attribute.Type = type;
                attribute.UseDomainValues = useDomainValues;
                Command("INSERT INTO PatchAttribute (Name, Type, UseDomainValues) VALUES (@p0, @p1, @p2)", attributeName, (int)type, useDomainValues ? 1 : 0).ExecuteNonQuery();
                // LastInsertRowId is the id of the row just inserted on this connection, so it
                // must be read before any other insert runs.
                attribute.Id = connection.LastInsertRowId;
                // Adding the attribute to the cache lets the next call with the same name find it
                // instead of inserting it again.
                PatchAttributesCache.Instance.PatchAttributes.Add(attribute);
            }

            PatchAttributeInstance patchAttributeInstance = new PatchAttributeInstance();
            patchAttributeInstance.Attribute = attribute;
            patchAttributeInstance.LibraryPatch = patch;
            // Only one of DomainValueId or Value is set. LoadPatchAttributeInstances relies on
            // this: it reads Value only when DomainValueId is NULL.
            if (attribute.UseDomainValues)
                patchAttributeInstance.DomainValueId = GetOrAddDomainValue(attribute, value).Id;
            else
                patchAttributeInstance.Value = value;
            // The tag joins the patch's in-memory tags before its row is written.
            patch.PatchAttributesMap.Add(patchAttributeInstance);

            // A date keeps its parsed text, so that "now" is stored as the time it meant.
            string text = patchAttributeInstance.DateValue.HasValue ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:yyyy/MM/dd HH:mm:ss}", patchAttributeInstance.DateValue) : patchAttributeInstance.Value;
            Command("INSERT INTO PatchAttributeInstance (PatchId, AttributeId, DomainValueId, Value, NumericValue) VALUES (@p0, @p1, @p2, @p3, @p4)",
                patch.Id, attribute.Id, patchAttributeInstance.DomainValueId, text, NumericValue(patchAttributeInstance)).ExecuteNonQuery();
            // The id is taken right after the insert, for the same reason as for the attribute
            // above.
            patchAttributeInstance.Id = connection.LastInsertRowId;
            return patchAttributeInstance;
        }

        /// <summary>
        /// The search compares exact, case-sensitive text, so "Rock" and "rock" become two domain
        /// values. A new value's NumericValue comes from its typed fields, and it is added to the
        /// attribute's list so later calls with the same text reuse it.
        /// </summary>
        private PatchAttributeDomainValue GetOrAddDomainValue(PatchAttribute attribute, string value)
        {
            foreach (PatchAttributeDomainValue existing in attribute.DomainValues)
            {
                if (existing.Value == value)
                    return existing;
            }
            PatchAttributeDomainValue domainValue = new PatchAttributeDomainValue();
            domainValue.Attribute = attribute;
            domainValue.Value = value;
            Command("INSERT INTO PatchAttributeDomainValue (AttributeId, Value, NumericValue) VALUES (@p0, @p1, @p2)", attribute.Id, value, NumericValue(domainValue)).ExecuteNonQuery();
            domainValue.Id = connection.LastInsertRowId;
            attribute.DomainValues.Add(domainValue);
            return domainValue;
        }

        public void DeletePatchAttributeInstance(PatchAttributeInstance patchAttributeInstance)
        {
            // Only the tag's own row is deleted; the domain value it pointed to stays in the table
            // and in the attribute's list.
            Command("DELETE FROM PatchAttributeInstance WHERE Id = @p0", patchAttributeInstance.Id).ExecuteNonQuery();
            patchAttributeInstance.LibraryPatch.PatchAttributesMap.Remove(patchAttributeInstance);
        }

        /// <summary>
        /// Builds a new collection, with each attribute taken from the cache by id, so Open must
        /// already have loaded that attribute. A tag with a domain value gets only its
        /// DomainValueId, and NumericValue is not read back.
        /// LibraryPatch.ForceLoadPatchAttributeInstances puts the result in place of the patch's
        /// tags.
        /// </summary>
        public OrderedPatchAttributeInstanceCollection LoadPatchAttributeInstances(LibraryPatch patch)
        {
            OrderedPatchAttributeInstanceCollection patchAttributeInstances = new OrderedPatchAttributeInstanceCollection();
            using (SQLiteDataReader reader = Command("SELECT Id, AttributeId, DomainValueId, Value FROM PatchAttributeInstance WHERE PatchId = @p0", patch.Id).ExecuteReader())
            {
                while (reader.Read())
                {
                    PatchAttributeInstance patchAttributeInstance = new PatchAttributeInstance();
                    patchAttributeInstance.Id = reader.GetInt64(0);
                    patchAttributeInstance.Attribute = PatchAttributesCache.Instance.GetPatchAttributeById(reader.GetInt64(1));
                    patchAttributeInstance.LibraryPatch = patch;
                    if (reader.IsDBNull(2))
                        patchAttributeInstance.Value = reader.GetString(3);
                    else
                        patchAttributeInstance.DomainValueId = reader.GetInt64(2);
                    patchAttributeInstances.Add(patchAttributeInstance);
                }
            }
            return patchAttributeInstances;
        }

        /// <summary>
        /// The number of patches of each file type, by extension, in the given libraries, or in all
        /// of them when none are given.
        /// </summary>
        public Dictionary<string, long> CollectStatistics(WaitWindow waitWindow, List<Library> libraries, out string total)
        {
            Dictionary<string, long> statistics = new Dictionary<string, long>();
            long patches = 0;
            using (SQLiteDataReader reader = Command("SELECT LibraryId, Path FROM LibraryPatch").ExecuteReader())
            {
                while (reader.Read())
                {
                    long libraryId = reader.GetInt64(0);
                    if (libraries != null && libraries.Count > 0 && !libraries.Exists(library => library.Id == libraryId))
                        continue;
                    string type = Path.GetExtension(reader.GetString(1)).ToLower();
                    // The first patch of a type starts its count at 1; each later one adds 1.
                    statistics[type] = (statistics.ContainsKey(type) ? statistics[type] : 0) + 1;
                    patches++;
                }
            }
            total = "Total: " + patches + " patches";
            return statistics;
        }

        /// <summary>
        /// A database error is told to the user.
        /// </summary>
        public void CheckFatalError(Exception exception)
        {
            // Only a SQLiteException shows the message; any other exception passes through this
            // method with no effect.
            if (exception is SQLiteException)
                MessageBox.Show("The library database failed: " + exception.Message, "Database error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
