using Newtonsoft.Json;namespace RalroZa.Models{ public class DeviceCreateDeviceResult {  public DeviceCreateDeviceResult() { } }}
