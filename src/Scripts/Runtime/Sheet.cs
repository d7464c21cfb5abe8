/*
 * Wraps a DataTable keyed by a "#id" column so rows can be read by id, enumerated in order, or
 * listed as distinct ids. Rows come back as Row wrappers whose indexers turn any failed cell read
 * into an empty string. SheetData is a plain holder for sheet contents and names.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Data;

public class SheetData
{
    public List<List<List<string>>> sheetContent;
    public List<string> sheetName;
    
    public SheetData()
    {
        
    }
}



public class Sheet : IEnumerable
{
    public DataTable dt;
    
    public Sheet(DataTable dt)
    {
        this.dt = dt;
    }
    public Row this[string id]
    {
        get
        {
            try{
                // Rows.Find throws when the table has no primary key; the catch then scans the
                // rows and returns the first whose #id text equals id.
                return new Row (dt.Rows.Find (id));
            }
            catch (System.Exception)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    if(dr["#id"].ToString() == id)
                    {
                        return new Row(dr);
                    }
                }
            }
            return null;
        }
    }

    private string[] keys = null;
    public string[] Keys
    {
        get{
            // Built on the first read and cached, so rows added to dt later are missing from Keys.
            if(keys==null)
            {
                DataView dv = new DataView(this.dt);
                DataTable dt2 = dv.ToTable(true, "#id");   // select DISTINCT so ids are unique
                DataRow[] dra = dt2.Select();  // Select all rows
                keys = new string[dra.Length];
                for(int i=0; i< keys.Length; i++)
                {
                    keys[i] = dra[i][0].ToString();
                }
            }
            return keys;
        }
    }
	
    /// <summary>
    /// Yields one Row per DataRow in table order; rows after the first blank id are never reached,
    /// even if they have ids.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
        IEnumerator etor = dt.Rows.GetEnumerator();
        
        while (etor.MoveNext())
        {
            DataRow dr = (DataRow)etor.Current;
            
            if (dr != null)
            {
                // Iteration will stop at first row with no id
                if (string.IsNullOrEmpty(dr["#id"].ToString())) break;
                
                Row row = new Row(dr);
                
                yield return row;
            }
        }
    }
    
    public class Row
    {
        private DataRow dr;
        
        public Row(DataRow dr)
        {
            this.dr = dr;
        }
        /// <summary>
        /// An out-of-range index or a failed read gives an empty string, and so does a DBNull cell,
        /// whose ToString is empty.
        /// </summary>
        public string this[ int id]
        {
            get{
                try
                {
                    return dr[id].ToString();
                } 
                catch (System.Exception) 
                {
                    
                }
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Works like the index form but by column name; an unknown name gives an empty string.
        /// </summary>
        public string this[string id]
        {
            get{
                try
                {
                    return dr[id].ToString();
                } 
                catch (System.Exception) 
                {
                    
                }
                return string.Empty;
            }
        }
    }
}
