/*
 * Data contracts for a news response holding articles, and for an update notice. Each DataMember
 * Name maps a lowercase serialized key such as "articleno" onto a property, so a property can be
 * renamed without changing the serialized form, while a changed Name no longer matches incoming
 * keys.
 */
using System.Windows;
using System.Runtime.Serialization;


namespace Lanteno.Rummage.UI
{
    [DataContract]
    public class NewsResponse 
    {
        /// <summary>
        /// The "news" key holds the whole article array.
        /// </summary>
        [DataMember(Name ="news")]
        public Article[] Articles { get; set; }
    }

    [DataContract]
    public class Article 
    {
        [DataMember(Name = "articleno")]
        public int ArticleNumber { get; set; }
        [DataMember(Name = "articletext")]
        public string ArticleText { get; set; }
        [DataMember(Name = "articlelink")]
        public string ArticleLink { get; set; }

    }

    [DataContract]
    public class Update 
    {
        [DataMember(Name = "updateversion")]
        public string UpdateVersion { get; set; }
        [DataMember(Name = "updatetext")]
        public string UpdateText { get; set; }
        [DataMember(Name = "updatelink")]
        public string UpdateLink { get; set; }

    }
}
