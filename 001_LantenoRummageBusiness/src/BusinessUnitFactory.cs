/*
 * Looks up, creates and bulk-deletes tag, tag-type, image and file-link records through a
 * repository, working inside the IUnitOfWork that each caller passes in. The constructor takes the
 * repository, progress reporter and file-type service from a dependency container. Each later
 * operation relies on those fields. Hard-coded master tags and tag types are found or created by
 * their enum names with underscores turned into spaces. Their Oids are held in two concurrent
 * caches, so later calls reload them by key in the current unit of work instead of searching
 * again. Extension lists and a common-word list are kept as fields under the file-processing
 * region.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lanteno.Rummage.Interfaces;
using Lanteno.Rummage.Interfaces.Business;
using Lanteno.Rummage.Interfaces.Repository;
using Unity;
using Lanteno.Rummage.Interfaces.Enums;
using Lanteno.Utils.Data;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.ProgramDetectors;
using Lanteno.Utils.Interfaces.Repository;


namespace Lanteno.Rummage.Business
{
    public partial class BusinessUnitFactory : IBusinessUnitFactory
    {
        /// <summary>
        /// Kept after construction so further services can be resolved from the same container; the
        /// three fields below are resolved once, up front.
        /// </summary>
        private IUnityContainer container;
        private IRummageRepository repository;
        private IFileTypeService fileTypeService;
        private IRummageProgress statusManager;
        /// <summary>
        /// Never assigned in the constructor, so it stays null until some other code sets it.
        /// </summary>
        private Dictionary<string, string[]> fileGroupingExtensions;

        /// <summary>
        /// Resolves the repository, progress reporter and file-type service from the container in
        /// that order before storing the container itself. A registration missing from the
        /// container makes construction fail here rather than at first use.
        /// </summary>
        public BusinessUnitFactory(IUnityContainer cont)
        {
            repository = cont.Resolve<IRummageRepository>();
            statusManager = cont.Resolve<IRummageProgress>();
            fileTypeService = cont.Resolve<IFileTypeService>();
            container = cont;
        }

        #region Assorted Utility Operations

        /// <summary>
        /// Deletes the tag local metadata table before the base tag table, so the metadata rows are
        /// gone before the tags they belong to. The second argument, true, is passed unchanged to
        /// every table delete in this region.
        /// </summary>
        public void ClearAllTags(ref IUnitOfWork uow)
        {
            repository.DeleteAllRecordsInTable<IBaseTagLocalMetadata>(uow, true);
            repository.DeleteAllRecordsInTable<IBaseTag>(uow, true);
        }

        public void ClearAllCollectionMembers(ref IUnitOfWork uow)
        {
            repository.DeleteAllRecordsInTable<ITagCollectionMember>(uow, true);
        }

        public void ClearAllCollectionHeaders(ref IUnitOfWork uow)
        {
            repository.DeleteAllRecordsInTable<ITagCollectionHeader>(uow, true);
        }

        public void ClearAllAssociatedImages(ref IUnitOfWork uow)
        {
            repository.DeleteAllRecordsInTable<IAssociatedImage>(uow, true);
        }

        public void ClearAllTagTypes(ref IUnitOfWork uow)
        {
            repository.DeleteAllRecordsInTable<ITypeTag>(uow, true);
        }

        /// <summary>
        /// Empties the two association tables first and only then the file link table, so no tag or
        /// collection association is left pointing at a deleted file link during the sequence.
        /// </summary>
        public void ClearAllFileLinks(ref IUnitOfWork uow)
        {
            repository.DeleteAllRecordsInTable<IFileTagAssociation>(uow, true);
            repository.DeleteAllRecordsInTable<IFileTagCollectionAssociation>(uow, true);
            repository.DeleteAllRecordsInTable<IFileLink>(uow, true);
        }

        /// <summary>
        /// Makes sure the FileType master tag exists, then commits the unit of work straight away.
        /// The document-type variant below does not commit, so its caller must commit itself.
        /// </summary>
        public void AddIfMissingCommonFileTypeTags(ref IUnitOfWork uow)
        {
            GetHardCodedMasterTagAddIfMissing(ref uow, RummageHardCodedMasterTags.FileType);
            uow.CommitChanges();
        }

        /// <summary>
        /// Only ensures the Document tag type exists and is cached; nothing is committed here.
        /// </summary>
        public void AddIfMissingCommonDocumentTypeTags(ref IUnitOfWork uow)
        {
            GetHardCodedTagTypeAddIfMissing(ref uow, RummageHardCodedTagTypes.Document);
        }

        /// <summary>
        /// Runs the table clears in a fixed order: associated images, file links with their
        /// associations, collection headers, collection members, and finally tags with their
        /// metadata. Tag types are not cleared here; ClearAllTagTypes must be called separately.
        /// </summary>
        public void ClearAll(ref IUnitOfWork uow)
        {
            ClearAllAssociatedImages(ref uow);
            ClearAllFileLinks(ref uow);
            ClearAllCollectionHeaders(ref uow);
            ClearAllCollectionMembers(ref uow);
            ClearAllTags(ref uow);
        }

        /// <summary>
        /// The unit of work is not used. The call asks the repository's list refresher to refresh
        /// every subscribing list, passing true.
        /// </summary>
        public void RefreshAll(ref IUnitOfWork uow)
        {
            repository.ListRefresher.RefreshAllSubscribingLists(true);
        }

        /// <summary>
        /// Finds an IFileTagAssociation whose tag and file match the given pair, or has the
        /// repository add one. The returned record is discarded, so the call is made only for that
        /// side effect.
        /// </summary>
        public void AddIfMissingFileTagAssociation(ref IUnitOfWork uow, IBaseTag tag, IFileLink file)
        {
                repository.GetRecordAddIfDoesntExist<IFileTagAssociation>(
                    uow,
                    x => x.IAssociatedTag == tag && x.IFileToBeAssociatedWith == file);
        }
        #endregion

        #region Caching

        /// <summary>
        /// Maps each hard-coded master tag to the Oid of its tag record. Filled only by
        /// GetHardCodedMasterTagAddIfMissing and never cleared, so ClearAllTags leaves entries here
        /// that still point at deleted records.
        /// </summary>
        private ConcurrentDictionary<RummageHardCodedMasterTags, int> masterCodesCache = new ConcurrentDictionary<RummageHardCodedMasterTags, int>();
        /// <summary>
        /// Same idea as masterCodesCache, but for hard-coded tag types, filled by
        /// GetHardCodedTagTypeAddIfMissing.
        /// </summary>
        private ConcurrentDictionary<RummageHardCodedTagTypes, int> masterCodeTypesCache = new ConcurrentDictionary<RummageHardCodedTagTypes, int>();

        #endregion

        /// <summary>
        /// Turns an enum member's name into display text by replacing underscores with spaces. For
        /// example, a member named File_Type yields "File Type". That text is the name used to
        /// store and match tags and tag types.
        /// </summary>
        public static string GetSpacedNameFromEnum(System.Enum e)
        {
            return e.ToString().Replace("_", " ");
        }

        /// <summary>
        /// Returns the tag record for a hard-coded master tag, creating it when absent. On a cache
        /// hit the Oid is loaded through the caller's unit of work as an ITagText, so the object
        /// belongs to that session. On a miss the master tag type is fetched or created first and
        /// stamped with this master tag. The tag is then added with its spaced enum name, an empty
        /// description and the primary flag set. Its Oid is cached before the tag is saved.
        /// </summary>
        public IBaseTag GetHardCodedMasterTagAddIfMissing(ref IUnitOfWork uow, RummageHardCodedMasterTags masterTag)
        {
            // ContainsKey and the indexer are separate steps. An entry is only ever added, never
            // removed, so a key seen here is still present when read.
            if (masterCodesCache.ContainsKey(masterTag))
            {
                return uow.GetObjectByKey<ITagText>(masterCodesCache[masterTag]);
            }
            IBaseTag tag = null;
            // The shared MasterTag type record is reused for every master tag. Its
            // RummageHardCodedMasterTagType property is overwritten with whichever master tag is
            // being created at the time.
            ITypeTag tagType = GetMasterTagTypeAddIfMissing(ref uow);
            tagType.RummageHardCodedMasterTagType = masterTag;
            // Text tag whose data is the spaced enum name. The true argument marks it as a primary
            // tag, and masterTag is passed as its primary tag type.
            tag = AddTagIfMissing<ITagText, string>(ref uow, GetSpacedNameFromEnum(masterTag), "",
                tagType, true, masterTag);
            // TryAdd leaves an existing entry untouched, so if two threads create the same master
            // tag at once, the first Oid stored wins.
            masterCodesCache.TryAdd(masterTag, tag.Oid);
            tag.Save();
            return tag;
        }

        public ITypeTag GetMasterTagTypeAddIfMissing(ref IUnitOfWork uow)
        {
            return GetHardCodedTagTypeAddIfMissing(ref uow, RummageHardCodedTagTypes.MasterTag);
        }

        /// <summary>
        /// Returns the type tag for a hard-coded tag type, finding it by its spaced enum name or
        /// having the repository add it. Both the cached and the fresh paths call
        /// SetRummageHardCodedTagType before returning, so the returned object always carries the
        /// enum value regardless of which path supplied it.
        /// </summary>
        public ITypeTag GetHardCodedTagTypeAddIfMissing(ref IUnitOfWork uow, RummageHardCodedTagTypes tagType)
        {
            if (masterCodeTypesCache.ContainsKey(tagType))
            {
                // Reloads by the cached Oid through the current unit of work, not from an object
                // held from an earlier session.
                var cachedTypeTag = uow.GetObjectByKey<ITypeTag>(masterCodeTypesCache[tagType]);
                cachedTypeTag.SetRummageHardCodedTagType(tagType);
                return cachedTypeTag;
            }
            var tagTypeNameFromEnum = GetSpacedNameFromEnum(tagType);

            // Matches on TypeName equal to the spaced name. For example, the MasterTag member is
            // looked up as "MasterTag", because it contains no underscore. The false argument is
            // passed on to the repository unchanged.
            var typeTag =
                repository.GetRecordAddIfDoesntExist<ITypeTag>(uow,
                    x => x.TypeName == tagTypeNameFromEnum, false);
            typeTag.SetRummageHardCodedTagType(tagType);
            // Caches the Oid, not the object, so later calls can reload it in whatever unit of
            // work they are given.
            masterCodeTypesCache.TryAdd(tagType, typeTag.Oid);
            return typeTag;
        }

        /// <summary>
        /// Looks up a thumbnail record by the file hash supplied by the caller; the image bytes are
        /// not hashed here. The lambda ignores its argument and calls
        /// GetAssociatedThumbBailForFileAddIfMissing with the image data and that hash.
        /// </summary>
        public IAssociatedImageFileThumbNail GetAssociatedThumbNailForFileAddIfMissing(
            ref IUnitOfWork uow, byte[] imageData, string hashOfFile)
        {
            return
                repository.GetRecordAddIfDoesntExist<IAssociatedImageFileThumbNail>(uow,
                    x => x.HashofFile == hashOfFile, s => GetAssociatedThumbBailForFileAddIfMissing(imageData, hashOfFile));
        }

        /// <summary>
        /// Unlike the thumbnail lookup, the key is computed here by hashing the image bytes. Two
        /// images with identical bytes therefore resolve to one record, whatever name each call
        /// passes.
        /// </summary>
        public IAssociatedImage GetAssociatedImageAddIfMissing(ref IUnitOfWork uow, byte[] imageData, string name)
        {
            var pictureHash = Lanteno.Utils.Data.Hashing.Hash(imageData);
            return
                repository.GetRecordAddIfDoesntExist<IAssociatedImage>(uow,
                    x => x.ImageHash == pictureHash, s => GetAssociatedImageAddIfMissing(imageData, pictureHash, name));
        }

        /// <summary>
        /// Convenience overload for an image-bearing tag. It passes null for the argument after the
        /// type tag and false for both flags into the full overload.
        /// </summary>
        public T AddTagIfMissing<T, U>(ref IUnitOfWork uow, U tag, string desc,
            ITypeTag typeOfTag, IAssociatedImage image, RummageHardCodedMasterTags primaryTagType)
            where T : ITagBaseTagWithData<U>
        {
            return AddTagIfMissing<T, U>(ref uow, tag, desc, typeOfTag, null, image, false, false, primaryTagType);
        }

        /// <summary>
        /// Convenience overload with no image. Both the argument after the type tag and the image
        /// are null, the first flag is false, and primaryTag is passed through as the second flag.
        /// </summary>
        public T AddTagIfMissing<T, U>(ref IUnitOfWork uow, U tag, string desc,
            ITypeTag typeOfTag, bool primaryTag, RummageHardCodedMasterTags primaryTagType)
            where T : ITagBaseTagWithData<U>
        {
            return AddTagIfMissing<T, U>(ref uow, tag, desc, typeOfTag, null, null, false, primaryTag, primaryTagType);
        }

        #region File processing

        /// <summary>
        /// Starts true; together with the other FirstCall fields below, it is initialised once per
        /// factory instance.
        /// </summary>
        bool firstCallFilesNeedingHashing = true;

        bool FirstCallFilesNeedingCompressing = true;

        bool FirstCallFilesNeedingNTFSLinkCreating = true;

        bool FirstCallFileImportRecordsReadyForCleanUp = true;

        bool FirstCallFilesNeedingFileLinkRecordAdding = true;

        /// <summary>
        /// Office and document extensions, each stored upper-case with its leading dot. An exact,
        /// case-sensitive comparison would match only extensions in that form, so ".docx" would not
        /// match ".DOCX".
        /// </summary>
        private string[] commonOfficeDocumentsExtensions =
        {
            ".MDB", ".ACCDB", ".PUB", ".QXD", ".DOC", ".DOCX", ".DOT", ".DOTX", ".RTF", ".TXT",
            ".PCL", ".PDF", ".XPS", ".POT", ".PPS", ".PPT", ".PPTM", ".PPTX", ".PPSX", ".THMX",
            ".SHW", ".XLS", ".XLSX", ".XLT", ".XLTM", ".XLSB", ".XLW", ".XLSM", ".WKS", ".AWS", ".CSV",
            ".TSV", ".HTML", ".XHTML", ".MHTML", ".ASP", ".ASPX", ".PL", ".WPD", ".MPP", ".VSD"
        };

        /// <summary>
        /// Image, audio, video and other media extensions, in the same upper-case, leading-dot form
        /// as the document list, so the same matching rule applies.
        /// </summary>
        private string[] commonMediaExtensions =
        {
            ".MPG", ".AVI", ".BMP", ".GIFF", ".GIF", ".ICO", ".JPEG", ".PCX", ".JPG", ".PICT", ".TIF", ".TIFF",
            ".PNG", ".PSD", ".AI", ".RAW", ".WMF", ".CDR", ".SKP", ".AN8", ".WMA", ".M4A", ".M4P", ".MP2", ".MP3",
            ".VOX", ".AMC", ".WAV", ".FLAC", ".MID", ".MOD", ".ASX", ".MSU", ".PLS", ".M3U", ".RAM", ".XPL", ".ZPL",
            ".3GP", ".WMV", ".MPEG", ".CAM", ".FLV", ".FLA", ".MOV", ".SWF", ".M4V", ".MP4", ".FCP", ".PPJ", ".MSWMM",
            ".WLMP", ".VEG", ".WAD", ".MUS", ".DSG", ".GBX", ".PAK", ".ALS", ".STF", ".SYN"
        };

        bool FirstCallFilesNeedingBasicTagging = true;
        bool FirstCallFilesNeedingContentsIndexing = true;

        private string[] commonWords =
        {
            "the", "and", "to", "of", "a", "I", "in", "was", "he", "that", "it", "his", "her", "you", "as", "had",
            "with", "for", "she", "not", "at", "but", "be", "my", "on", "have", "him", "is", "said", "me", "which",
            "by", "so", "this", "all", "from", "they", "no", "were", "if", "would", "or", "when", "what", "there",
            "been", "one", "could", "very", "an", "who", "them", "Mr", "we", "now", "more", "out", "do", "are", "up",
            "their", "your", "will", "little", "than", "then", "some", "into", "any", "well", "much", "about", "time",
            "know", "should", "man", "did", "like", "upon", "such", "never", "only", "good", "how", "before", "other",
            "see", "must", "am", "own", "come", "down", "say", "after", "think", "made", "might", "being", "Mrs",
            "again", "great", "two", "can", "go", "over", "too", "here", "came", "old", "thought", "himself", "where",
            "our", "may", "first", "way", "has", "though", "without", "went", "us", "away", "day", "make", "these",
            "young", "nothing", "long", "shall", "sir", "back", "don't", "house", "ever", "yet", "take", "every",
            "hand", "most", "last", "eyes", "its", "miss", "having", "off", "looked", "even", "while", "dear", "look",
            "many", "life", "still", "mind", "quite", "another", "those", "just", "head", "tell", "better", "always",
            "saw", "seemed", "put", "face", "let", "took", "poor", "place", "why", "done", "herself", "found", "through",
            "same", "going", "under", "enough", "soon", "home", "give", "indeed", "left", "get", "once", "mother",
            "heard", "myself", "rather", "love", "knew", "got", "lady", "room", "something", "yes", "thing", "father",
            "perhaps", "sure", "heart", "oh", "right", "against", "three", "men", "night", "people", "door", "told",
            "round", "because", "woman", "till", "felt", "between", "both", "side", "seen", "morning", "began", "whom",
            "however", "asked", "things", "part", "almost", "moment", "looking", "want", "far", "hands", "gone", "world",
            "few", "towards", "gave", "friend", "name", "best", "word", "turned", "kind", "cried", "since", "anything",
            "next", "find", "half", "hope", "called", "nor", "words", "hear", "brought", "set", "each", "replied", "wish",
            "voice", "whole", "together", "manner", "new", "believe", "course", "least", "years", "answered", "among",
            "stood", "sat", "speak", "leave", "work", "keep", "taken", "end", "less", "present", "family", "often", "wife",
            "whether", "master", "coming", "mean", "returned", "evening", "light", "money", "cannot", "whose", "boy",
            "days", "near", "matter", "suppose", "gentleman", "used", "says", "really", "rest", "business", "full", "help",
            "child", "sort", "passed", "lay", "small", "behind", "girl", "feel", "fire", "care", "alone", "open", "person",
            "call", "given", "I'll", "sometimes", "making", "short", "else", "large", "within", "chapter", "TRUE", "country",
            "times", "ask", "answer", "air", "kept", "hour", "letter", "happy", "reason", "pretty", "husband", "certain",
            "others", "ought", "does", "known", "it's", "bed", "table", "that's", "ready", "read", "already", "pleasure",
            "either", "means", "spoke", "taking", "friends", "talk", "hard", "walked", "turn", "strong", "thus", "yourself",
            "high", "along", "above", "feeling", "glad", "children", "doubt", "nature", "themselves", "black", "hardly",
            "town", "sense", "saying", "deal", "account", "use", "white", "bad", "everything", "can't", "neither", "wanted",
            "mine", "close", "return", "dark", "fell", "subject", "bear", "appeared", "fear", "state", "thinking", "also",
            "point", "therefore", "fine", "case", "doing", "held", "certainly", "walk", "lost", "question", "company",
            "continued", "fellow", "truth", "water", "possible", "hold", "afraid", "bring", "honour", "low", "ground",
            "added", "five", "remember", "except", "power", "seeing", "dead", "I'm", "usual", "able", "second", "arms", "late",
            "opinion", "window", "brother", "live", "four", "none", "death", "arm", "road", "hair", "sister", "entered",
            "sent", "married", "longer", "immediately", "god", "women", "hours", "ten", "understand", "son", "horse", "wonder",
            "cold", "beyond", "please", "fair", "became", "sight", "met", "afterwards", "eye", "year", "show", "general", "itself",
            "silence", "lord", "wrong", "turning", "daughter", "stay", "forward", "O", "interest", "thoughts", "followed", "won't",
            "different", "opened", "several", "idea", "received", "change", "laid", "strange", "nobody", "fact", "during", "feet", "tears", "run", "purpose", "character", "body", "ran", "past", "order", "need", "pleased", "trouble", "whatever", "dinner", "happened", "sitting", "getting", "there's", "besides", "soul", "ill", "early", "rose", "aunt", "hundred", "minutes", "across", "carried", "sit", "observed", "suddenly", "creature", "conversation", "worse", "six", "quiet", "chair", "doctor", "tone", "standing", "living", "sorry", "stand", "meet", "instead", "wished", "ah", "lived", "try", "red", "smile", "sound", "expected", "silent", "common", "meant", "tried", "until", "mouth", "distance", "occasion", "cut", "marry", "likely", "length", "story", "visit", "deep", "seems", "street", "remained", "become", "led", "speaking", "natural", "giving", "further", "struck", "week", "loved", "drew", "seem", "church", "knows", "object", "ladies", "marriage", "book", "appearance", "pay", "I've", "obliged", "particular", "pass", "thank", "form", "knowing", "lips", "knowledge", "former", "blood", "sake", "fortune", "necessary", "presence", "feelings", "corner", "beautiful", "talking", "spirit", "ago", "foot", "circumstances", "wind", "presently", "comes", "attention", "wait", "play", "easy", "real", "clear", "worth", "cause", "send", "spirits", "chance", "didn't", "view", "pleasant", "party", "beginning", "horses", "stopped", "notice", "duty", "he's", "age", "figure", "leaving", "sleep", "entirely", "twenty", "fall", "promise", "months", "broken", "heavy", "secret", "thousand", "happiness", "comfort", "minute", "act", "human", "fancy", "strength", "showed", "pounds", "nearly", "probably", "captain", "piece", "school", "write", "laughed", "reached", "repeated", "walking", "father's", "heaven", "beauty", "shook", "sun", "waiting", "moved", "bit", "desire", "news", "front", "effect", "laugh", "uncle", "fit", "miles",
            "handsome", "caught", "hat", "regard", "gentlemen", "supposed", "easily", "impossible", "glass", "resolved", "grew", "consider", "green",
            "considered", "unless", "stop", "forth", "expect", "perfectly", "altogether", "surprise", "sudden", "free", "exactly", "grave",
            "carriage", "believed", "service", "angry", "putting", "carry", "everybody", "mentioned", "looks", "scarcely", "society",
            "affection", "exclaimed", "dress", "die", "earth", "latter", "garden", "step", "perfect", "countenance", "liked", "dare", "pain", "companion", 
            "journey", "paper", "opportunity", "makes", "honest", "arrived", "you'll", "bright", "pity", "directly", "cry", "trust", "fast", "ye", "warm",
            "danger", "trees", "breakfast", "rich", "engaged", "proper", "talked", "respect", "fixed", "hill", "wall", "determined", "wild", "shut",
            "top", "plain", "scene", "sweet", "especially", "public", "acquaintance", "forget", "history", "pale", "pray", "books", "afternoon", "man's",
            "otherwise", "mention", "position", "speech", "gate", "'em", "boys", "yours", "drink", "slowly", "broke", "clothes", "fond", "pride", 
            "watch", "sooner", "settled", "paid", "reply", "tea", "lie", "running", "died", "gentle", "particularly", "allowed",
            "outside", "placed", "joy", "hearing", "note", "condition", "follow", "begin", "neck", "serious", "hurt", "kindness", "mere", "farther", 
            "changed", "o'clock", "passing", "girls", "force", "situation", "greater", "expression", "eat", "reading", "spoken", "raised", "anybody",
            "started", "following", "although", "sea", "proud", "future", "quick", "safe", "temper", "laughing", "ears", "difficulty", "meaning", "servant", "sad",
            "advantage", "appear", "offer", "breath", "opposite", "number", "miserable", "law", "rising", "favour", "save", "twice", "single", "blue", "noise", "stone",
            "mistress", "surprised", "allow", "spot", "burst", "keeping", "line", "understood", "court", "finding", "direction", "anxious", "pocket", "around",
            "conduct", "loss", "fresh", "below", "hall", "satisfaction", "land", "telling", "passion", "floor", "break", "lying", "waited", "closed", "meeting",
            "trying", "seat", "king", "confidence", "offered", "stranger", "somebody", "matters", "noble", "pardon", "private", "sharp", "evil", "weeks", "justice", "hot",
            "cast", "letters", "youth", "lives", "health", "finished", "hoped", "holding", "touch", "spite", "delight", "bound", "consequence", "rain", "wouldn't",
            "third", "hung", "ways", "weather", "written", "difference", "kitchen", "she's", "mother's", "persons", "quarter", "promised", "hopes", "brown", "nay", 
            "seven", "simple", "wood", "beside", "middle", "ashamed", "lose", "dreadful", "move", "generally", "cousin", "surely", "satisfied", "bent", "shoulder", 
            "art", "field", "quickly", "thrown", "tired", "share", "pair", "to-morrow", "aware", "colour", "writing", "whenever", "quietly", "fool", "forced",
            "touched", "smiling", "taste", "dog", "spent", "steps", "worst", "legs", "watched", "ay", "thee", "eight", "worthy", "wrote", "manners", "proceeded",
            "frightened", "somewhat", "born", "greatest", "charge", "degree", "shame", "places", "ma'am", "couldn't", "tongue", "according", "box", "wine",
            "filled", "servants", "calling", "fallen", "supper"
        };

        /// <summary>
        /// Initialised to true, like the other FirstCall fields in this region.
        /// </summary>
        bool FirstCallFilesNeedingThumbNailsCreating = true;
        #endregion
    }
}
