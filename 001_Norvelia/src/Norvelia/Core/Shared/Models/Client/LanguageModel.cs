/*
 * Shapes for fetching an application's strings in one language and receiving them back as numbered
 * entries. The Languages enum supplies the numbers: NONE is 0, the value an unset LanguageId or Id
 * holds.
 */
using System.Collections.Generic;

namespace Norvelia.Core.Shared.Models.Client
{
    public enum Languages
    {
        NONE,
        English,
        Spanish,
        French,
        Italian,
        German,
        Portuguese,
        Default
    }

    public class LanguageModel
    {
        public int Id { get; set; }
    }

    public class AppStringsRequestModel
    {
        public string ApplicationId { get; set; }
        public int LanguageId { get; set; }
    }

    /// <summary>
    /// The strings of one language, each under its number.
    /// </summary>
    public class LocalizedAppStringsModel
    {
        public List<LocalizedStringModel> Strings { get; set; } = new List<LocalizedStringModel>();
    }

    public class LocalizedStringModel
    {
        public int Id { get; set; }
        public string String { get; set; }
    }
}
