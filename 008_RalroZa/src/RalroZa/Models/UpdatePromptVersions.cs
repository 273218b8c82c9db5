using Newtonsoft.Json;namespace RalroZa.Models{ public class UpdatePromptVersions {  [JsonProperty(PropertyName = "windowsAppStore")]  public string WindowsAppStore {   get;   set;  } }}
