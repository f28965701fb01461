/*
 * Defines plain settings objects for a table and its columns, and stores them in one JSON document
 * in the "Forms\\Table Columns" settings stream. That document is an object keyed by table key.
 * Save reads the whole document, replaces the entry for one key, then truncates the stream and
 * writes the document back. Load returns null when there is no stream, the key is missing, or its
 * entry is not an object. Sort order is written as "asc", "desc" or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BELSATEC.Core;
using System.Json;

namespace BELSATEC.ViewModels
{
    public class TableColumnSettings
    {
        /// <summary>
        /// The defaults match TableColumn: DisplayIndex -1 and Width NaN. Visibility keeps its enum
        /// default, Visible.
        /// </summary>
        public TableColumnSettings()
        {
            DisplayIndex = -1;
            Width = Double.NaN;
        }

        public Visibility Visibility { get; set; }

        public int DisplayIndex { get; set; }

        public double Width { get; set; }
    }

    public class TableSettings
    {
        /// <summary>
        /// ColumnSettings is left null here. Deserialize fills it only when a "columns" array is
        /// present.
        /// </summary>
        public TableSettings()
        {
            SortedColumnIndex = -1;
            SortOrder = SortOrder.None;
        }

        public List<TableColumnSettings> ColumnSettings { get; set; }

        public string ValidationKey { get; set; }

        public int SortedColumnIndex { get; set; }

        public SortOrder SortOrder { get; set; }

        public int LeftFrozenColumnCount { get; set; }

        public int RightFrozenColumnCount { get; set; }

        static JsonValue Serialize(TableSettings settings)
        {
            // ColumnSettings must not be null here, or Select throws. Columns are written in list
            // order, so their position in the array is what identifies them. A width never set
            // (NaN, which JSON has no number for) is written as null.
            var columns = new JsonArray(settings.ColumnSettings.Select(c => (JsonValue)new JsonObject
            {
                { "pixelWidth", Double.IsNaN(c.Width) ? null : (JsonValue)c.Width }, 
                { "hidden", c.Visibility == Visibility.Collapsed },
                { "index", c.DisplayIndex }
            }));

            return new JsonObject
            {
                { "validationKey", settings.ValidationKey },
                { "sortColumn", settings.SortedColumnIndex },
                { "sortType", SortOrderToSortType(settings.SortOrder) },
                { "leftFrozenColumns", settings.LeftFrozenColumnCount },
                { "rightFrozenColumns", settings.RightFrozenColumnCount },
                { "columns", columns }
            };
        }

        /// <summary>
        /// The document root must be an object holding an object under key. Every field is
        /// optional, and a missing field keeps the constructor's default. For example, an entry
        /// without "sortType" gives SortOrder.None.
        /// </summary>
        static TableSettings Deserialize(JsonValue value, string key)
        {
            var root = value as JsonObject;
            if (root != null && root.ContainsKey(key))
            {
                var table = root[key] as JsonObject;
                if (table != null)
                {
                    var settings = new TableSettings();

                    if (table.ContainsKey("validationKey"))
                    {
                        settings.ValidationKey = (string)(table["validationKey"]);
                    }

                    if (table.ContainsKey("sortColumn"))
                    {
                        settings.SortedColumnIndex = (int)table["sortColumn"];
                    }

                    if (table.ContainsKey("sortType"))
                    {
                        settings.SortOrder = SortTypeToSortOrder((string) table["sortType"]);
                    }

                    if (table.ContainsKey("leftFrozenColumns"))
                    {
                        settings.LeftFrozenColumnCount = (int)table["leftFrozenColumns"];
                    }

                    if (table.ContainsKey("rightFrozenColumns"))
                    {
                        settings.RightFrozenColumnCount = (int)table["rightFrozenColumns"];
                    }

                    if (table.ContainsKey("columns"))
                    {
                        // If "columns" is missing or is not an array, ColumnSettings stays null.
                        if (table["columns"] is JsonArray columns)
                        {
                            settings.ColumnSettings =
                                new List<TableColumnSettings>(columns.Select(c => JsonObjectToTableColumnSettings(c)));
                        }
                    }

                    return settings;
                }
            }
            return null;
        }

        /// <summary>
        /// A column entry that is not an object still produces default settings, so every array
        /// position stays filled. A null pixelWidth, as Serialize writes for NaN, leaves Width at
        /// NaN.
        /// </summary>
        static TableColumnSettings JsonObjectToTableColumnSettings(JsonValue columnValue)
        {
            var settings = new TableColumnSettings();

            if (columnValue is JsonObject column)
            {
                if (column.ContainsKey("pixelWidth") && column["pixelWidth"] != null)
                {
                    settings.Width = (double)column["pixelWidth"];
                }

                if (column.ContainsKey("hidden"))
                {
                    settings.Visibility = (bool)column["hidden"] ? Visibility.Collapsed : Visibility.Visible;
                }

                if (column.ContainsKey("index"))
                {
                    settings.DisplayIndex = (int)column["index"];
                }
            }
            return settings;
        }

        /// <summary>
        /// None and any other value map to an empty string, which SortTypeToSortOrder reads back as
        /// None.
        /// </summary>
        static string SortOrderToSortType(SortOrder sortOrder)
        {
            switch (sortOrder)
            {
                case SortOrder.None:
                    return String.Empty;

                case SortOrder.Ascending:
                    return "asc";

                case SortOrder.Descending:
                    return "desc";
            }
            return String.Empty;
        }

        /// <summary>
        /// Any other string, including null or an empty string, gives None.
        /// </summary>
        static SortOrder SortTypeToSortOrder(string sortType)
        {
            switch (sortType)
            {
                case "asc":
                    return SortOrder.Ascending;

                case "desc":
                    return SortOrder.Descending;

            }
            return SortOrder.None;
        }

        /// <summary>
        /// If the store returns no stream, nothing is saved. An existing document is parsed only
        /// when the stream has content. Content that is not a JSON object is replaced by a new
        /// object holding only this key, and any other entries are lost.
        /// </summary>
        public static void Save(string key, TableSettings settings)
        {
            using (var stream = StoreSettings.LoadSettingsStream("Forms\\Table Columns", true))
            {
                if (stream != null)
                {
                    var value = stream.Length > 0 ? JsonValue.Load(stream) as JsonObject : null;
                    if (value == null)
                    {
                        value = new JsonObject
                        {
                            { key, Serialize(settings) }
                        };
                    }
                    else
                    {
                        value[key] = Serialize(settings);
                    }

                    // Truncating before writing means a shorter document leaves no old bytes after
                    // the new JSON.
                    stream.SetLength(0);
                    value.Save(stream);
                }
            }
        }

        /// <summary>
        /// Opens the same stream as Save. If there is no stream the result is null, and otherwise
        /// Deserialize decides whether the key gives settings.
        /// </summary>
        public static TableSettings Load(string key)
        {
            using (var stream = StoreSettings.LoadSettingsStream("Forms\\Table Columns", false))
            {
                if (stream != null)
                {
                    return Deserialize(JsonObject.Load(stream), key);
                }
            }
            return null;
        }
    }
}
