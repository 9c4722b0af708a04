// Mosaik.Schema: languages.
namespace Mosaik.Schema
{
    /// <summary>
    /// Languages.EnumToCode derives the code from these names, so renaming a member changes its
    /// code: german_DE_de gives "de", kurdish_Bad_ku gives "ku" and English gives "en". Members are
    /// numbered in order from English at 0, so inserting a member shifts the numbers of those after
    /// it.
    /// </summary>
    public enum Language
    {
        English,
        calabresa_BR_pt,
        english_GB_en,
        finnish_FI_fi,
        french_FR_fr,
        german_CH_de,
        german_DE_de,
        hungarian_HU_hu,
        indonesian_ID_id,
        italian_IT_it,
        japanese_JP_ja,
        klingon_KX_kx,
        korean_KR_ko,
        kurdish_Bad_ku,
        lithuanian_LT_lt,
        lusophone_BR_pt,
        mocki_BR_mk,
        portuguese_PT_pt,
        russian_RU_ru,
        spanish_ES_es,
        turkish_TR_tr,
        vietnamese_VN_vi
    }

    public class LanguageDTO : PlainObject
    {
        public Language Language { get; set; }

        /// <summary>
        /// The cast reads dto.Language, so a null dto throws NullReferenceException.
        /// </summary>
        public static explicit operator Language(LanguageDTO dto) => dto.Language;
    }

    public class LanguageRequest : PlainObject
    {
        public LanguageDTO Language { get; set; }
    }
}
