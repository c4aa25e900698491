// Stand-in for a SOAP web service (what Simple.Net.DynamicService calls): /calc.asmx with its WSDL (?WSDL),
// SOAP 1.1 document/literal, two methods computed from their arguments: Add(int a, int b) and Repeat(string text, int times).
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace StandInServer
{
    [HttpPath("/calc.asmx")]
    public class SoapService : IHttpHandler
    {
        private const string Tns = "urn:standin:calc";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        public void Serve(HttpCall call)
        {
            if (call.Verb == "GET" && call.Query.Equals("wsdl", StringComparison.OrdinalIgnoreCase))
            {
                string host = call.Header("Host") ?? ("127.0.0.1:" + StandIn.HttpPort);
                call.Send(200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(Wsdl("http://" + host + "/calc.asmx")));
                return;
            }
            if (call.Verb != "POST")
            {
                call.SendText(400, "POST a SOAP 1.1 envelope, or GET ?WSDL");
                return;
            }
            // Malformed XML, a missing argument or a non-numeric value throws here or in the
            // switch below, and the host then answers with a plain-text 500, whereas a SOAP 1.1
            // service answers such errors with a Fault envelope.
            XElement op = XDocument.Parse(Encoding.UTF8.GetString(call.Body)).Root.Element(Soap + "Body").Elements().First();
            Func<string, string> arg = n => (string)op.Elements().FirstOrDefault(e => e.Name.LocalName == n);
            string result;
            switch (op.Name.LocalName)
            {
                case "Add":
                    result = (int.Parse(arg("a")) + int.Parse(arg("b"))).ToString();
                    break;
                case "Repeat":
                    result = string.Concat(Enumerable.Repeat(arg("text") ?? "", int.Parse(arg("times"))));
                    break;
                default:
                    var fault = new XElement(Soap + "Envelope", new XElement(Soap + "Body", new XElement(Soap + "Fault",
                        new XElement("faultcode", "soap:Client"), new XElement("faultstring", "Unknown method " + op.Name.LocalName))));
                    call.Send(500, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(fault.ToString()));
                    return;
            }
            XNamespace t = Tns;
            var env = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
                new XElement(Soap + "Body", new XElement(t + (op.Name.LocalName + "Response"),
                    new XElement(t + (op.Name.LocalName + "Result"), result))));
            call.Send(200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + env.ToString(SaveOptions.DisableFormatting)));
        }

        private static string Wsdl(string location)
        {
            return @"<?xml version=""1.0"" encoding=""utf-8""?>
<wsdl:definitions xmlns:wsdl=""http://schemas.xmlsoap.org/wsdl/"" xmlns:soap=""http://schemas.xmlsoap.org/wsdl/soap/""
    xmlns:s=""http://www.w3.org/2001/XMLSchema"" xmlns:tns=""" + Tns + @""" targetNamespace=""" + Tns + @""">
  <wsdl:types>
    <s:schema elementFormDefault=""qualified"" targetNamespace=""" + Tns + @""">
      <s:element name=""Add""><s:complexType><s:sequence>
        <s:element minOccurs=""1"" maxOccurs=""1"" name=""a"" type=""s:int"" />
        <s:element minOccurs=""1"" maxOccurs=""1"" name=""b"" type=""s:int"" />
      </s:sequence></s:complexType></s:element>
      <s:element name=""AddResponse""><s:complexType><s:sequence>
        <s:element minOccurs=""1"" maxOccurs=""1"" name=""AddResult"" type=""s:int"" />
      </s:sequence></s:complexType></s:element>
      <s:element name=""Repeat""><s:complexType><s:sequence>
        <s:element minOccurs=""0"" maxOccurs=""1"" name=""text"" type=""s:string"" />
        <s:element minOccurs=""1"" maxOccurs=""1"" name=""times"" type=""s:int"" />
      </s:sequence></s:complexType></s:element>
      <s:element name=""RepeatResponse""><s:complexType><s:sequence>
        <s:element minOccurs=""0"" maxOccurs=""1"" name=""RepeatResult"" type=""s:string"" />
      </s:sequence></s:complexType></s:element>
    </s:schema>
  </wsdl:types>
  <wsdl:message name=""AddSoapIn""><wsdl:part name=""parameters"" element=""tns:Add"" /></wsdl:message>
  <wsdl:message name=""AddSoapOut""><wsdl:part name=""parameters"" element=""tns:AddResponse"" /></wsdl:message>
  <wsdl:message name=""RepeatSoapIn""><wsdl:part name=""parameters"" element=""tns:Repeat"" /></wsdl:message>
  <wsdl:message name=""RepeatSoapOut""><wsdl:part name=""parameters"" element=""tns:RepeatResponse"" /></wsdl:message>
  <wsdl:portType name=""CalcServiceSoap"">
    <wsdl:operation name=""Add""><wsdl:input message=""tns:AddSoapIn"" /><wsdl:output message=""tns:AddSoapOut"" /></wsdl:operation>
    <wsdl:operation name=""Repeat""><wsdl:input message=""tns:RepeatSoapIn"" /><wsdl:output message=""tns:RepeatSoapOut"" /></wsdl:operation>
  </wsdl:portType>
  <wsdl:binding name=""CalcServiceSoap"" type=""tns:CalcServiceSoap"">
    <soap:binding transport=""http://schemas.xmlsoap.org/soap/http"" />
    <wsdl:operation name=""Add"">
      <soap:operation soapAction=""" + Tns + @"/Add"" style=""document"" />
      <wsdl:input><soap:body use=""literal"" /></wsdl:input><wsdl:output><soap:body use=""literal"" /></wsdl:output>
    </wsdl:operation>
    <wsdl:operation name=""Repeat"">
      <soap:operation soapAction=""" + Tns + @"/Repeat"" style=""document"" />
      <wsdl:input><soap:body use=""literal"" /></wsdl:input><wsdl:output><soap:body use=""literal"" /></wsdl:output>
    </wsdl:operation>
  </wsdl:binding>
  <wsdl:service name=""CalcService"">
    <wsdl:port name=""CalcServiceSoap"" binding=""tns:CalcServiceSoap"">
      <soap:address location=""" + location + @""" />
    </wsdl:port>
  </wsdl:service>
</wsdl:definitions>";
        }
    }
}
