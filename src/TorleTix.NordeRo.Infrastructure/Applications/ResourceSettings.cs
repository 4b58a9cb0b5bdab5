/*
 * Holds a built-in set of application settings as a single JSON document in a compile-time string
 * constant, so the values are available without reading any file. The JSON has three top-level
 * objects: RemotePaths and Urls, whose entries are almost all empty strings here, and ManualLinks,
 * which maps each plugin or process name to the web address of its manual page. Every value is a
 * plain string, and nothing in this class parses or checks the text.
 */
namespace TorleTix.NordeRo.Infrastructure.Applications;

/// <summary>
/// A static class cannot be instantiated, so the constant below is its only content and is reached
/// only through the type name. Because the class is internal, code outside this assembly cannot
/// name it.
/// </summary>
internal static class ResourceSettings
{
    /// <summary>
    /// The value is a C# raw string literal, so the many double quotes inside the JSON need no
    /// escaping. Its text starts on the line after the opening quotes and ends before the newline
    /// that precedes the closing quotes. The closing quotes sit in the first column, so the
    /// compiler strips no indentation, and each line keeps its own leading spaces exactly as
    /// written. For example, the RemotePaths line keeps its two leading spaces. A few ManualLinks
    /// lines are indented with tabs instead of spaces, which JSON treats as ordinary whitespace.
    /// Because this is a const, any change takes effect only after the assembly is rebuilt. An edit
    /// must still leave valid JSON, with a comma between entries and none after the last entry in
    /// each object. Otherwise whatever parses the string will fail at run time rather than at
    /// compile time.
    /// </summary>
    public const string Json = """
{
  "RemotePaths": {
    "FamiliesRoot": "",
    "FamiliesLibrary": "",
    "AnnotationFamily": "",
    "ArchitectureFamily": "",
    "StructureFamily": "",
    "MEPFamily": "",
    "AddinsRoot": "",
    "InternalAddins": "",
    "NavisworksAddIns": "",
    "RevitAddins": "",
    "AddinData": "",
    "AddinsDataProjectSelection": "",
    "AddinsDataProjectPrefixes": "",
    "StandardsRoot": "",
    "DevelopersStandards": "",
    "InternalInstructionsPdfCommon": "",
    "NewsPage": "",
    "PluginsData": ""
  },
  "Urls": {
    "UsersWebApi": "",
    "TelegramBotWebApi": "",
    "ProjectsWebApi": "",
    "StatisticsWebApi": "",
    "SmtpBotWebApi": "https://smtp.office-portal.example/api/mail/send"
  },
  "ManualLinks": {
    "DesignProcessWithBim": "https://wiki.office-portal.example/books/process-proektirovaniia-s-bim-dlia-rpgip",
    "RoomRelocation": "https://wiki.office-portal.example/books/plagin-pomeshheniia-iz-sviazi",
    "Cats": "https://wiki.office-portal.example/books/plagin-grust-toska",
    "BeamUtils": "https://wiki.office-portal.example/books/plagin-peremycka",
	"Finishing": "https://wiki.office-portal.example/books/menedzer-otdelki-pomeshhenii",
	"Sweeps": "https://wiki.office-portal.example/books/plagin-razvertki",
	"Zoning": "https://wiki.office-portal.example/books/plagin-zonirovanie",
	"AlignPipes": "https://wiki.office-portal.example/books/plagin-vyrovniat",
    "AnalyticsAlignment": "https://wiki.office-portal.example/books/plagin-vyravnivanie-sten",
    "AnalyticsUpdater": "https://wiki.office-portal.example/books/plagin-vklvykl-analitiku",
    "AreaByFace": "https://wiki.office-portal.example/books/plagin-ploshhad-poverxnostei",
    "Axes2D3D": "https://wiki.office-portal.example/books/plagin-2d3d-osi",
    "BeamPriority": "https://wiki.office-portal.example/books/plagin-prioritet-balki",
    "CheckLevels": "https://wiki.office-portal.example/books/plagin-proverka-urovnei",
    "CollisionLog": "https://wiki.office-portal.example/books/plagin-prosmotr-kollizii",
    "ConnectionInspector": "https://wiki.office-portal.example/books/plagin-soedinit-konnektory",
    "ContextFilter": "https://wiki.office-portal.example/books/plagin-kontekstnyi-filtr",
    "CopyTags": "https://wiki.office-portal.example/books/plagin-skopirovat-marki",
    "CreateSpaces": "https://wiki.office-portal.example/books/plagin-sozdanie-prostranstv",
    "CreateViews": "https://wiki.office-portal.example/books/plagin-sozdat-vidy",
    "CreateViewsBySystem": "https://wiki.office-portal.example/books/plagin-sozdat-vidy-po-sistemam",
    "CreateWorksets": "https://wiki.office-portal.example/books/plagin-sozdat-rabocie-nabory",
    "CropView": "https://wiki.office-portal.example/books/plagin-podrezat-vid",
    "DivideFloor": "https://wiki.office-portal.example/books/plagin-razdelit-polplitu",
    "ElementJunctions": "https://wiki.office-portal.example/books/plagin-primykaniia",
    "FamilyChecker": "https://wiki.office-portal.example/books/plagin-proverka-semeistv",
    "FamilyInformation": "https://wiki.office-portal.example/books/plagin-informaciia-o-semeistve",
    "FamilyLibrary": "https://wiki.office-portal.example/books/plagin-biblioteka-semeistv",
    "FamilyPlacer": "https://wiki.office-portal.example/books/plagin-razmestit-semeistva",
    "GridAlignment": "https://wiki.office-portal.example/books/plagin-vyravnivanie-2d-osei",
    "GridsBorder": "https://wiki.office-portal.example/books/plagin-granica-osei",
    "Iterator": "https://wiki.office-portal.example/books/plagin-iterator",
    "JoinParameters": "https://wiki.office-portal.example/books/plagin-obieedinenie-parametrov",
    "JoinUtils": "https://wiki.office-portal.example/books/plaginy-paketnoe-soedinenie-geometrii-v-revit",
    "LargestSizeSection": "https://wiki.office-portal.example/books/plagin-naibolsii-razmer",
    "LinkedElements": "https://wiki.office-portal.example/books/plagin-rabota-s-id-v-sviazannyx-failax",
    "ModelChecker": "https://wiki.office-portal.example/books/plagin-proverka-modelei",
    "Numerator": "https://wiki.office-portal.example/books/plagin-numerator",
    "OpeningsStatement": "https://wiki.office-portal.example/books/plagin-vedomost-otverstii",
    "ParametersDuplication": "https://wiki.office-portal.example/books/plagin-dublirovanie-parametrov",
    "PilesNumbering": "https://wiki.office-portal.example/books/plagin-nomera-svai",
    "ReplacePipes": "https://wiki.office-portal.example/books/plagin-pomeniat-mestami",
    "SheetManager": "https://wiki.office-portal.example/books/plagin-menedzer-listov",
    "SwitchAnalytics": "https://wiki.office-portal.example/books/plagin-perekliucit-analitiku",
    "SystemConfigurator": "https://wiki.office-portal.example/books/plagin-konfigurator-sistem",
    "TopElevation": "https://wiki.office-portal.example/books/plagin-otmetka-verxa",
    "ViewTemplateUtils": "https://wiki.office-portal.example/books/plagin-upravlenie-sablonami-vidov",
    "WorksetResponsibility": "https://wiki.office-portal.example/books/plagin-upravlenie-otvetstvennymi",
	"CreateOpenings": "https://wiki.office-portal.example/books/nabor-plaginov-otverstiia/page/otverstiia-0-sozdanie-otverstii",
    "LevelManager": "https://wiki.office-portal.example/books/plagin-menedzer-urovnei",
    "ApartmentLayout": "https://wiki.office-portal.example/books/plagin-kvartirografiia",
    "TransformOpenings": "https://wiki.office-portal.example/books/nabor-plaginov-otverstiia/page/otverstiia-2-perevod-103-v-105",
    "SendOpenings": "https://wiki.office-portal.example/books/nabor-plaginov-otverstiia/page/otverstiia-3-otpravka-otverstii-v-bd",
    "OpeningsDatabase": "https://wiki.office-portal.example/books/nabor-plaginov-otverstiia/page/otverstiia-4-baza-dannyx-otverstii",
    "IntersectOpeningsWithRegions": "https://wiki.office-portal.example/books/nabor-plaginov-otverstiia/page/otverstiia-6-oblasti-filtracii",
    "Spds": "https://wiki.office-portal.example/books/plagin-spds",
    "FormworkCalculation": "https://wiki.office-portal.example/books/plagin-podscet-opalubki"
  }
}
""";
}
