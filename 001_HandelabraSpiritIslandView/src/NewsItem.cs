/*
 * A read-only view of a Parse object of class NewsItem. Each property reads one stored field
 * through the base helpers, so an absent field yields a default rather than failing: null for
 * strings, the image and dates, zero for numbers, and an empty sequence for lists. No property
 * caches its result, so every read goes back to the underlying object.
 */
using Parse;
using System;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// Binds this subclass to the Parse class name NewsItem.
    /// </summary>
    [ParseClassName("NewsItem")]
    public class NewsItem : BaseParseObject
    {
        /// <summary>
        /// Field names as stored in the Parse object; the properties below read these keys.
        /// </summary>
        public const string TitleKey = "title";
        public const string DescriptionKey = "description";
        public const string ButtonTitleKey = "buttonTitle";
        public const string ButtonURLKey = "buttonURL";
        public const string ImageKey = "image";
        public const string WeightKey = "weight";
        public const string MinBuildKey = "minBuild";
        public const string MaxBuildKey = "maxBuild";
        public const string PlatformsKey = "platforms";
        public const string StoresKey = "stores";
        public const string OwnedExpansionsKey = "ownedExpansions";
        public const string MissingExpansionsKey = "missingExpansions";
        public const string StartDateKey = "startDate";
        public const string EndDateKey = "endDate";

        public string Title
        {
            get
            {
                return GetValue<string>(TitleKey);
            }
        }

        public string Description
        {
            get
            {
                return GetValue<string>(DescriptionKey);
            }
        }

        public string ButtonTitle
        {
            get
            {
                return GetValue<string>(ButtonTitleKey);
            }
        }

        public string ButtonURL
        {
            get
            {
                return GetValue<string>(ButtonURLKey);
            }
        }

        public ParseFile Image
        {
            get
            {
                return GetValue<ParseFile>(ImageKey);
            }
        }

        public string ImageURL
        {
            get
            {
                // Stays null when there is no image file or the file has no URL; otherwise it is
                // the absolute form of the file's URL.
                string imageURL = null;
                var image = Image;
                if (image != null && image.Url != null)
                {
                    imageURL = image.Url.AbsoluteUri;
                }
                return imageURL;
            }
        }

        public int Weight
        {
            get
            {
                // An absent weight reads as 0.
                return GetValue<int>(WeightKey);
            }
        }

        public int MinBuild
        {
            get
            {
                // Absent build bounds read as 0, which callers can't tell apart from an explicit
                // 0.
                return GetValue<int>(MinBuildKey);
            }
        }

        public int MaxBuild
        {
            get
            {
                return GetValue<int>(MaxBuildKey);
            }
        }


        public IEnumerable<string> Platforms
        {
            get
            {
                // Each list element is converted with ToString, and an absent key gives an empty
                // sequence.
                return GetStringList(PlatformsKey);
            }
        }


        public IEnumerable<string> Stores
        {
            get
            {
                return GetStringList(StoresKey);
            }
        }


        public IEnumerable<string> OwnedExpansions
        {
            get
            {
                return GetStringList(OwnedExpansionsKey);
            }
        }

        public IEnumerable<string> MissingExpansions
        {
            get
            {
                return GetStringList(MissingExpansionsKey);
            }
        }


        public DateTime? StartDate
        {
            get
            {
                // Read as a nullable date, so an absent start or end date comes back as null
                // rather than the minimum date.
                return GetValue<DateTime?>(StartDateKey);
            }
        }

        public DateTime? EndDate
        {
            get
            {
                return GetValue<DateTime?>(EndDateKey);
            }
        }
    }
}
