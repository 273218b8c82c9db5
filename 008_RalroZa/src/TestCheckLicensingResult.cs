using Newtonsoft.Json;namespace RalroZa.Models{ public class TestCheckLicensingResult {  [JsonProperty(PropertyName = "isAllowed")]  public bool IsAllowed {   get;   set;  } }}
