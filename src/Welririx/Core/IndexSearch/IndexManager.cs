/*
 * Builds and searches a Lucene index of one moniker's table. Create reads the key and the
 * configured fields from the user's database and rewrites the index folder. Open attaches a
 * searcher, and Search returns each hit's stored key and fields. Open must run before Search,
 * which otherwise works on a null searcher. Create replaces any index already in the folder.
 */
using System;
using System.Data;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using Welririx.Core.AccessControl;
using Welririx.Core.ConfigurationNew.Derived.Monikers;

namespace Welririx.Core.IndexSearch
{
    /// <summary>The Lucene index of a component moniker's table rows: the key and the indexed fields of each row.</summary>
    public class IndexManager
    {
        /// <summary>
        /// A standard analyzer with an empty stop-word set, so words such as "the" and "and" are
        /// indexed and can be searched. Queries should be parsed with this same analyzer so their
        /// terms match the indexed ones.
        /// </summary>
        public static readonly Analyzer Analyzer = new StandardAnalyzer(LuceneVersion.LUCENE_48, CharArraySet.EMPTY_SET);

        private readonly string m_Folder;
        private readonly MonikerElement m_Component;
        private readonly string[] m_Fields;
        private readonly IAccessUser m_User;
        /// <summary>
        /// Null until Open runs.
        /// </summary>
        private IndexSearcher m_Searcher;

        public IndexManager(string folder, MonikerElement component, string[] fields, IAccessUser user)
        {
            m_Folder = folder;
            m_Component = component;
            m_Fields = fields;
            m_User = user;
        }

        public bool Exists()
        {
            using (var dir = FSDirectory.Open(m_Folder))
                return DirectoryReader.IndexExists(dir);
        }

        /// <summary>Builds the index anew from the table in the user's database.</summary>
        public void Create()
        {
            // The key is selected first, so row[0] below is the key. The configured field names
            // must be column names of the table.
            DataTable rows = m_User.UsersDefaultProvider.Query(string.Format("SELECT {0}, {1} FROM {2}",
                m_Component.Key, string.Join(", ", m_Fields), m_Component.Table));
            // CREATE mode discards any index already in the folder before the rows are added.
            using (var dir = FSDirectory.Open(m_Folder))
            using (var writer = new IndexWriter(dir, new IndexWriterConfig(LuceneVersion.LUCENE_48, Analyzer) { OpenMode = OpenMode.CREATE }))
            {
                foreach (DataRow row in rows.Rows)
                {
                    // StringField indexes the key as one untokenized term for exact lookup, while
                    // TextField splits field text into words. DBNull values convert to an empty
                    // string.
                    var doc = new Document { new StringField(m_Component.Key, Convert.ToString(row[0]), Field.Store.YES) };
                    foreach (string field in m_Fields)
                        doc.Add(new TextField(field, Convert.ToString(row[field]), Field.Store.YES));
                    writer.AddDocument(doc);
                }
                // The commit writes the new segments. A searcher opened earlier keeps its old view
                // until Open runs again.
                writer.Commit();
            }
        }

        public void Open()
        {
            m_Searcher = new IndexSearcher(DirectoryReader.Open(FSDirectory.Open(m_Folder)));
        }

        public SearchDocuments Search(Query query, int maxResults)
        {
            var result = new SearchDocuments();
            // Hits come back best score first, and there are at most maxResults of them.
            foreach (ScoreDoc hit in m_Searcher.Search(query, maxResults).ScoreDocs)
            {
                Document doc = m_Searcher.Doc(hit.Doc);
                var found = new SearchDocument { Key = doc.Get(m_Component.Key) };
                // A field missing from a stored document is returned as null.
                foreach (string field in m_Fields)
                    found.Fields[field] = doc.Get(field);
                result.Add(found);
            }
            return result;
        }
    }
}
