/*
 * Keeps the GEM link configuration (report-to-VID links, event-to-report links and equipment
 * constant values) in one in-memory DataSet that is read from and written to an XML file. The
 * constructor tries to load the file next to the assembly. If that fails, it builds an empty
 * three-table schema instead, and nothing is written until Save is called. Each table has a Select
 * method that turns rows into the Config data objects, a DeleteAll method, and an insert method
 * that appends rows. Replacing stored links therefore means calling DeleteAll, then the insert
 * method, then Save. Lists of IDs are stored as comma-joined strings, which the data objects parse
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Data;
using System.IO;

namespace Semi.Gem.Config
{
    public class GemDatabase
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(typeof(GemDatabase));

        public string Path { set; get; }

        /// <summary>
        /// Holds every table. Open replaces it with the loaded set, which may be null, and Create
        /// replaces it with a fresh one, so the table methods read whatever the last of those calls
        /// left here.
        /// </summary>
        protected DataSet m_db = new DataSet();

        public GemDatabase()
        {
            // Save() writes back to this path. If Open fails, Create gives an empty schema in
            // memory only, so a missing file stays missing until the first Save.
            Path = Secs.Utils.Helper.AssemblyRelativeFilename("GemLink.db");

            // Open datebase
            if (Open(Path) == false)
                Create();
        }

        /// <summary>
        /// Creates the new database file
        /// </summary>
        /// <returns></returns>
        public virtual bool Create()
        {
            try
            {
                // Open may have left m_db null when the loader returned null, so the old set is
                // disposed only when one exists.
                if (m_db != null)
                {
                    m_db.Dispose();
                    m_db = null;
                }

                m_db = new DataSet();

                //---------------------
                // Define tables
                //---------------------
                DataTable dtbReportLink = m_db.Tables.Add("ReportLink");
                // One row per report: the report ID and its VIDs as a comma-joined string. For
                // example, report 5 with VIDs 100 and 101 is stored as 5, "100,101".
                dtbReportLink.Columns.Add("ReportID", typeof(uint));
                dtbReportLink.Columns.Add("VID", typeof(string));

                //---------------------
                DataTable dtbEventLink = m_db.Tables.Add("EventLink");
                // One row per event. Unlike ReportLink, the ReportID column here holds a
                // comma-joined list of report IDs as text, and Enabled records whether the event
                // link is turned on.
                dtbEventLink.Columns.Add("EventID", typeof(uint));
                dtbEventLink.Columns.Add("ReportID", typeof(string));
                dtbEventLink.Columns.Add("Enabled", typeof(bool));

                //---------------------
                DataTable dtbEcidTable = m_db.Tables.Add("ECID");
                dtbEcidTable.Columns.Add("ECID", typeof(uint));
                dtbEcidTable.Columns.Add("Value", typeof(string));//must be string
            }
            catch (Exception ex)
            {
                // Failures are swallowed without logging; the caller only sees false.
                ex.ToString();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads and open the specified database
        /// </summary>
        /// <param name="strFilePath">The specified database to open.</param>
        /// <returns></returns>
        public virtual bool Open(string strFilePath)
        {
            try
            {
                // If the loader throws, m_db keeps its previous value. If it returns null, m_db
                // becomes null and false is returned, which the constructor answers with Create.
                m_db = Secs.Utils.Helper.LoadObjectFromXml<DataSet>(strFilePath);

                if (m_db == null) return false;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Fail to load the database {0}", strFilePath), ex);
                return false;
            }

            return true;
        }

        //==============================================================================
        /// <summary>
        /// Saves to the current database file.
        /// </summary>
        /// <returns></returns>
        public virtual bool Save()
        {
            try
            {
                Secs.Utils.Helper.SaveObjectToXml(m_db, Path);

            }
            catch (Exception ex)
            {
                ex.ToString();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Saves the database a new file.
        /// </summary>
        /// <param name="strFilePath">The name of new file.</param>
        /// <returns></returns>
        public virtual bool Save(string strFilePath)
        {
            try
            {
                // Writes to the given file without changing Path, so a later Save() still targets
                // the original file.
                Secs.Utils.Helper.SaveObjectToXml(m_db, strFilePath);

            }
            catch (Exception ex)
            {
                ex.ToString();
                return false;
            }

            return true;
        }

        //==============================================================================
        public virtual List<GemDefineReportData> SelectLinkedReportID()
        {
            var results = new List<GemDefineReportData>();

            // Reads the ReportLink table directly; unlike the ECID methods, there is no Contains
            // check before the lookup.
            foreach (DataRow row in m_db.Tables["ReportLink"].Rows)
            {
                uint id = (uint)Convert.ChangeType(row["ReportID"], typeof(uint));

                string strVIDs = (string)Convert.ChangeType(row["VID"], typeof(string));

                GemDefineReportData report = new GemDefineReportData();
                report.m_nReportID = id;
                // The return value is not checked. If the VID text fails to parse, SetVIDList
                // leaves the list empty and the report is still returned with its ID.
                report.SetVIDList(strVIDs);

                results.Add(report);
            }

            return results;
        }

        public virtual void DeleteAllReportIDs()
        {
            m_db.Tables["ReportLink"].Rows.Clear();
        }

        /// <summary>
        /// Appends one row per argument with no duplicate check, so calling it twice with the same
        /// report yields two rows. An empty argument list returns true and changes nothing. If a
        /// row fails midway, earlier rows stay added and false is returned.
        /// </summary>
        public virtual bool InsertLinkedReportID(params GemDefineReportData[] report_ids)
        {
            try
            {
                foreach (var t in report_ids)
                {
                    DataRow row = m_db.Tables["ReportLink"].NewRow();

                    row["ReportID"] = t.m_nReportID;
                    row["VID"] = t.GetVIDListAsString();

                    m_db.Tables["ReportLink"].Rows.Add(row);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                return false;
            }

            return true;
        }

        //==============================================================================
        public virtual List<GemDefineEventLinkData> SelectLinkedEvent()
        {
            var results = new List<GemDefineEventLinkData>();

            foreach (DataRow row in m_db.Tables["EventLink"].Rows)
            {
                GemDefineEventLinkData eventLink = new GemDefineEventLinkData();

                uint id = (uint)Convert.ChangeType(row["EventID"], typeof(uint));
                eventLink.m_nID = id;

                bool enable = (bool)Convert.ChangeType(row["Enabled"], typeof(bool));
                eventLink.m_bEnabled = enable;

                // ToString is used here rather than ChangeType, so a DBNull cell becomes an empty
                // string and produces an empty report list.
                string sReportID = row["ReportID"].ToString();
                eventLink.SetReportIDList(sReportID);

                results.Add(eventLink);
            }

            return results;
        }

        public virtual void DeleteAllEventLinks()
        {
            m_db.Tables["EventLink"].Rows.Clear();
        }

        /// <summary>
        /// Same append behaviour as InsertLinkedReportID: no duplicate check, and rows added before
        /// a failure are kept.
        /// </summary>
        public virtual bool AppendEventLinks(params GemDefineEventLinkData[] evts)
        {
            try
            {
                foreach (var e in evts)
                {
                    DataRow row = m_db.Tables["EventLink"].NewRow();
                    row["EventID"] = e.m_nID;
                    row["ReportID"] = e.GetReportIDListAsString();
                    row["Enabled"] = e.m_bEnabled;

                    m_db.Tables["EventLink"].Rows.Add(row);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                return false;
            }

            return true;
        }

        //==============================================================================
        public virtual List<GemEqpConstantData> SelectECID()
        {
            var results = new List<GemEqpConstantData>();


            // A loaded file may lack the ECID table. In that case reading yields an empty list,
            // DeleteAllEcidData does nothing and InsertECID returns false.
            if (!m_db.Tables.Contains("ECID"))
                return results;

            foreach (DataRow row in m_db.Tables["ECID"].Rows)
            {
                uint des_ecid = (uint)Convert.ChangeType(row["ECID"], typeof(uint));

                string des_value = (string)Convert.ChangeType(row["Value"], typeof(string));

                GemEqpConstantData ecid = new GemEqpConstantData();
                ecid.m_nECID = des_ecid;
                ecid.m_strValue = des_value;
                results.Add(ecid);
            }

            return results;
        }

        public virtual void DeleteAllEcidData()
        {
            if (!m_db.Tables.Contains("ECID"))
                return;

            m_db.Tables["ECID"].Rows.Clear();
        }

        public virtual bool InsertECID(params GemEqpConstantData[] ecids)
        {
            if (!m_db.Tables.Contains("ECID"))
                return false;

            try
            {
                foreach (var t in ecids)
                {
                    DataRow row = m_db.Tables["ECID"].NewRow();

                    row["ECID"] = t.m_nECID;
                    // The value is kept as text whatever the constant's real type is; converting
                    // it is left to whoever reads m_strValue.
                    row["Value"] = t.m_strValue;

                    m_db.Tables["ECID"].Rows.Add(row);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                return false;
            }

            return true;
        }

    }
}
