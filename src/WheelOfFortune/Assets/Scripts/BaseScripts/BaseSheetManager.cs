/*
 * Loads an Excel workbook from StreamingAssets/Sheets/<subFolder><fileName>.xlsx into a DataSet
 * through ExcelReader, and caches a Sheet per table name. Init defaults fileName to the
 * GameObject's name before loading. LoadSheet builds one sheet at a time: it applies an optional
 * column filter, keys rows by the #id column, and fills blank cells from the row named in
 * #inherits. LoadData instead wraps every table as-is. Each file read blocks until the request
 * completes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Unity.IO.Compression;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class BaseSheetManager<T> : BaseManager<T>
    where T : BaseSheetManager<T> {
    protected string fileName;

    private DataSet dataSet;
    /// <summary>
    /// Prepended directly to fileName, so a non-empty value needs its own trailing slash.
    /// </summary>
    protected string subFolder = string.Empty;
    protected Dictionary<string, Sheet> sheets = new Dictionary<string, Sheet>();
    /// <summary>
    /// Per sheet name, the columns to keep. The filtered table holds only those columns with
    /// duplicate rows removed.
    /// </summary>
    protected Dictionary<string, string[]> filters = new Dictionary<string, string[]>();

    public virtual void Start() {
        Init();
    }

    public Sheet this[string sheetName] {
        get {
            return LoadSheet(sheetName);
        }
    }
    
    /// <summary>
    /// The workbook is read at most once, on first use, and the call waits in a loop until the
    /// request is done. A cache miss surfaces as a KeyNotFoundException from the dictionary, and
    /// the catch builds the sheet.
    /// </summary>
    public Sheet LoadSheet(string sheetName) {
        if (dataSet == null) {
            var wwwRequest = new WWW(Application.streamingAssetsPath + "/Sheets/" + subFolder + fileName + ".xlsx");
            while (!wwwRequest.isDone) { }

            dataSet = ExcelReader.GetDataSetFromByteArray(wwwRequest.bytes, fileName);
        }

        Sheet sheet = null;
        try {
            sheet = sheets[sheetName];
        } catch (Exception) {
            // The DataSet indexer gives null for a missing table name.
            var value = dataSet.Tables[sheetName];

            string[] strings;
            if (filters.TryGetValue(sheetName, out strings)) {
                var dataView = new DataView(value);
                // ToTable(true, ...) keeps only the listed columns and drops rows that are
                // identical across them.
                value = dataView.ToTable(true, strings);
            }

            if (value == null) {
                Debug.LogWarning("Table " + sheetName + " doesn't have values ");
                return null;
            }

            var column = value.Columns["#id"];
            try {
                // Rows.Find in InheritResolver looks rows up through this primary key. If #id is
                // missing or has duplicates, setting the key fails and only a warning is logged.
                value.PrimaryKey = new[] {column};
            } catch (Exception) {
                Debug.LogWarning("Couldn't set PrimaryKey to #id in sheet '" + sheetName + "' of file '" + fileName + "'");
            }

            DataColumn inheritColumn = null;
            try {
                inheritColumn = value.Columns["#inherits"];
            } catch (Exception) {
            }

            if (inheritColumn != null) {
                // Rewrites the table's rows in place during construction; the resolver object
                // itself is not kept.
                new InheritResolver(value, column, inheritColumn);
            } 

            sheet = new Sheet(value);
            sheets[sheetName] = sheet;
        }
        return sheet;
    }

    /// <summary>
    /// Fills each row's empty cells from the row whose #id matches its #inherits value, resolving
    /// the parent first so chains pass values down.
    /// </summary>
    private class InheritResolver {
        public DataTable table;
        public DataColumn idColumn;
        public DataColumn inheritColumn;

        private HashSet<DataRow> resolved = new HashSet<DataRow>();
        /// <summary>
        /// Rows whose parent chain is being walked right now. Meeting one again means the chain
        /// loops back on itself.
        /// </summary>
        private HashSet<DataRow> resolving = new HashSet<DataRow>();

        public InheritResolver(DataTable t, DataColumn idCol, DataColumn inheritCol) {
            table = t;
            idColumn = idCol;
            inheritColumn = inheritCol;

            foreach (DataRow row in table.Rows) {
                Resolve(row);
            }
        }

        private void Resolve(DataRow row) {
            if (resolved.Contains(row)) return;
            if (resolving.Contains(row)) {
                Debug.LogWarning("Couldn't resolve inheritance; #id '" + row["#id"] + "' created a cycle in '" + table.TableName + "'");
                return;
            }

            string inherit = row[inheritColumn].ToString();

            // Rows that inherit nothing keep their cells unchanged.
            if (inherit == string.Empty) {
                return;
            }

            DataRow inheritedRow = table.Rows.Find((object) inherit);

            if (inheritedRow != null) {
                // Resolving the parent first means values inherited from a grandparent have
                // already been copied into it.
                if (!resolved.Contains(row)) {
                    resolving.Add(row);
                    Resolve(inheritedRow);
                    resolving.Remove(row);
                }
                
                // Example: the parent has Cost "5". A child cell that is empty becomes "5". A
                // child cell holding "-" becomes empty and is not overwritten, because value still
                // holds "-". Non-empty cells, including #id and #inherits, are kept.
                foreach (DataColumn column in table.Columns) {
                    string value = row[column].ToString();
                    if (value == "-") {
                        row[column] = string.Empty;
                    }
                    if (value == string.Empty) {
                        row[column] = inheritedRow[column];
                    }
                }
            } else {
                Debug.LogWarning("Couldn't resolve inheritance; #id '" + inherit + "' not found in table '" + table.TableName + "'");
            }
            
            // Rows are marked done even when the parent was missing, so each row is processed at
            // most once.
            resolved.Add(row);
        }
    }

    private byte[] Decompress(byte[] gzip) {
        using (GZipStream stream = new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress)) {
            const int size = 2048;
            byte[] buffer = new byte[size];
            using (MemoryStream memory = new MemoryStream()) {
                int count = 0;
                do {
                    count = stream.Read(buffer, 0, size);
                    if (count > 0) {
                        memory.Write(buffer, 0, count);
                    }
                } while (count > 0);
                return memory.ToArray();
            }
        }
    }

    /// <summary>
    /// Wraps every table, replacing any cached Sheet of the same name. Filters, the #id key and
    /// inheritance are not applied on this path.
    /// </summary>
    protected void LoadData() {
        if (dataSet == null) {
            var wwwRequest = new WWW(Application.streamingAssetsPath + "/Sheets/" + subFolder + fileName + ".xlsx");
            while (!wwwRequest.isDone) { }

            dataSet = ExcelReader.GetDataSetFromByteArray(wwwRequest.bytes, fileName);
        }

        foreach (DataTable table in dataSet.Tables) {
            var sheet = new Sheet(table);
            sheets[table.TableName] = sheet;
        }
    }

    protected void ReloadData() {
        // Clearing the DataSet forces the workbook to be read from disk again.
        dataSet = null;
        LoadData();
    }

    protected bool CheckSheetExists(string name) {
        // Looks for a workbook with the given name in the same folder and returns true when the
        // request reports no error.
        var wwwRequest = new WWW(Application.streamingAssetsPath + "/Sheets/" + subFolder + name + ".xlsx");
        while (!wwwRequest.isDone) { }
        return string.IsNullOrEmpty(wwwRequest.error);
    }

    public override void Init() {
        // Without a file name set by a subclass, the workbook is named after this GameObject.
        if (fileName == null) {
            fileName = gameObject.name;
        }
        base.Init();
    }
    
}
