using Newtonsoft.Json;using System;using System.Linq;namespace RalroZa.Models{ public class ServerErrorResponse : BaseResponse {  public ServerErrorResponse() {  } }}
