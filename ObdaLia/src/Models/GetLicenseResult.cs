/*
 * Holds one licence entry deserialised from the JSON that NativeMethodsCaller.GetLicense2 reads
 * from the native layer. Every property is nullable and settable, so absent or null JSON values
 * stay null. With default serializer options, keys must match these names exactly, including case.
 */
namespace ObdaLia.Models;

public record GetLicenseResult
{
    public string? LizenzID { get; set; }
    public int? Programm { get; set; }
    public int? Version { get; set; }
    public int? LIZENZEN { get; set; }
    public DateTime? ABLAUF { get; set; }
    public int? GESPERRT { get; set; }
    public int? Offlineblocked { get; set; }
    /// <summary>
    /// Typed as object, so System.Text.Json fills these with a JsonElement rather than a concrete
    /// type.
    /// </summary>
    public object? PROBLEMSTART { get; set; }
    public object? ADRESSID { get; set; }
    public int? FeatureMAP1 { get; set; }
    public int? FeatureMAP2 { get; set; }
    public int? FeatureMAP3 { get; set; }
    public int? FeatureMAP4 { get; set; }
    public int? FeatureMAP5 { get; set; }
    public object? KUNDE { get; set; }
    public object? ANWENDER { get; set; }
    public object? RECHNUNG { get; set; }
    public object? URRECHNUNG { get; set; }
    public string? Hinweis { get; set; }
    public string? Bemerkung { get; set; }
    public string? AFS_CHANGE_LOG { get; set; }
}
