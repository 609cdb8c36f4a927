/*
 * Runs as a SOAP extension that wraps each outgoing message in compressed, protected Base64 text
 * and unwraps incoming messages before deserialization, while adding and checking a passport
 * header. ChainStream swaps the transport stream for a buffer; ProcessMessage then applies the
 * handlers by stage, reading the buffer and writing the result back. Handler types and parameters
 * come from the SecurityExtensionAttribute given to Initialize, and fresh handler instances are
 * created on every call. After a failing stage, errorOccur skips the later ones. Only the client
 * side is handled; server mode throws NotSupportedException.
 */
using System;
using System.IO;
using System.Text;
using System.Web.Services.Protocols;
using DALVALIO.Component.SecurityExtension;
using DALVALIO.Component.SecurityExtension.PassportModule;

namespace DALVALIO.Component.SecurityExtension
{					
	/// <summary>
	/// It is the main class.	
	/// </summary>
	public class SecurityExtension:SoapExtension
	{				
		/// <summary>
		/// The transport stream: incoming data is read from it and finished output is copied to it.
		/// </summary>
		protected Stream oldStream;	
		protected Stream newStream;
		/// <summary>
		/// Set by a failure in the first three stages; a failure in AfterSerialize is rethrown
		/// without setting it.
		/// </summary>
		protected bool errorOccur=false;
		protected SecurityExtensionAttribute attribute;		
		protected SecurityExtensionPacker securityExtensionPacker;		
		protected PassportInfoPacker passportInfoPacker;
		protected PassportInfo passportInfo;
		protected Exception exception;
		
		public override System.IO.Stream ChainStream(System.IO.Stream stream) 
		{						
			// The framework writes outgoing and reads incoming SOAP through the returned buffer,
			// so every stage below works on newStream.
			oldStream=stream;
			newStream=new MemoryStream();
			return newStream;			
		}		
		
		public override void ProcessMessage(SoapMessage message) 
		{			
			switch (message.Stage) 
			{
				//1. the InputContext is loading(Stream).
				//   for client, recevie(InStream) the respond from webservice after web service called(webrequest.getrespond).
				//   for web service, recevie(Request) the soap message from client(webrequest.getstream).
				case SoapMessageStage.BeforeDeserialize:											
					// Copies the raw transport text into the buffer and rewinds it so the whole
					// payload can be read into one array.
					Copy(oldStream,newStream);
					newStream.Position=0;
					byte[] buffer=new byte[newStream.Length];
					newStream.Read(buffer,0,(int)newStream.Length);
					
					//implement defined security 
					try
					{
						buffer=BeforeDeserializeHandler(buffer);
					}
					catch(Exception ex)
					{
						errorOccur=true;
						exception=ex;
						throw ex;
					}
											
					// Writing from position 0 and then cutting the length drops leftover bytes of
					// the longer encoded text; rewinding lets the deserializer read the plain
					// message.
					Copy(buffer,newStream);
					newStream.SetLength(buffer.Length);
					newStream.Position=0;					
					break;
				
				//1.1 the InputContext has been loading.
				//    for client, recevie(Stream) the respond from webservice and deserilized in client object(Post to client object).
				//    for web service, recevie(Post) the soap message from client and extract for web method invoked.
				case SoapMessageStage.AfterDeserialize:
					if(errorOccur)
						break;
						
					try
					{
						AfterDeserializeHandler(message);
					}	
					catch(Exception ex)
					{
						errorOccur=true;
						exception=ex;
						throw ex;
					}																				
					break;
					
				//2. the OutputContext is sending(Post).
				//   for client, sending(Request) the input context(OutStream) to webservice.
				//   for web service, sending(Post) the service result(OutText) to client.
				case SoapMessageStage.BeforeSerialize:						
					if(errorOccur)
						break;
						
					try
					{
						BeforeSerializeHandler(message);
					}
					catch(Exception ex)
					{
						errorOccur=true;					
						exception=ex;
						throw ex;
					}										
					break;	
					
				//2.1 the OutputContext has been loading.
				//    for client, sending(Stream) the input context(OutStream) to webservice.
				//    for web service, recevie(Stream) and call the web method and get the context and serilize soap message(Post to stream).
				case SoapMessageStage.AfterSerialize:
					if(errorOccur)
						return;
					
					// The serializer has just written the plain message into newStream; it is read
					// back whole, packed, written over itself and only then copied to the
					// transport stream.
					newStream.Position=0;
					buffer=new byte[newStream.Length];
					newStream.Read(buffer,0,(int)newStream.Length);
					
					try
					{
						buffer=AfterSerializeHandler(buffer);
					}
					catch(Exception ex)
					{
						throw ex;
					}

					Copy(buffer,newStream);
					newStream.SetLength(buffer.Length);
					newStream.Position=0;
					Copy(newStream,oldStream);	
					
					break;
					
				default:
					break;
			}
        }
		
		protected virtual void AfterDeserializeHandler(SoapMessage message)
		{
			IPassporter passporter=CreateInstance(attribute.SupporterPassporterType) as IPassporter;			
			if(passporter==null)
				throw new ConfigurationException("PassporterType","not implement the interface IPassporter.");
			
			passporter.SetParams(false,attribute.SupporterPassportParmas);				

			passportInfoPacker=new PassportInfoPacker();
			// The first passport parameter is the passport level, matching the order
			// SecurityExtensionAttribute builds.
			if(attribute.Port==PortType.Client)
				passportInfoPacker.UnpackForClient(passporter,message,(int)attribute.SupporterPassportParmas[0]);
			else
				throw new NotSupportedException("the tick virsion not support server.");
		}
		
		protected virtual void BeforeSerializeHandler(SoapMessage message)
		{
			IPassporter passporter=CreateInstance(attribute.SponsorPassporterType) as IPassporter;			
			if(passporter==null)
				throw new ConfigurationException("PassporterType","not implement the interface IPassporter.");
			
			passporter.SetParams(true,attribute.SponsorPassportParmas);							

			passportInfoPacker=new PassportInfoPacker();
			if(attribute.Port==PortType.Client)
				passportInfoPacker.PackForClient(passporter,message,(int)attribute.SponsorPassportParmas[0]);
			else
				throw new NotSupportedException("the tick virsion not support server.");
		}
		
		/// <summary>
		/// Builds the sender's compresser and protecter from the attribute, lets
		/// SecurityExtensionPacker combine them with the port type, and returns the result as ASCII
		/// Base64 bytes.
		/// </summary>
		protected virtual byte[] AfterSerializeHandler(byte[] input)
		{
			ICompresser compresser=CreateInstance(attribute.SponsorCompresserType) as ICompresser;			
			if(compresser==null)
				throw new ConfigurationException("CompresserType","not implement the interface ICompresser.");
			
			compresser.SetParams(true,attribute.SponsorCompresserParmas);
			
			IProtecter protecter=CreateInstance(attribute.SponsorProtecterType) as IProtecter;
			if(protecter==null)
				throw new ConfigurationException("ProtecterType","not implement the interface IProtecter.");
			
			protecter.SetParams(true,attribute.SponsorProtecterParmas);				
	
			securityExtensionPacker=new SecurityExtensionPacker();
			byte[] buffer=securityExtensionPacker.Pack(input,(int)attribute.Port,compresser,protecter);						
			buffer=ToBase64(buffer);		
			return buffer;
		}
		
		/// <summary>
		/// Mirror of AfterSerializeHandler: Base64 is decoded first, then the packer undoes
		/// protection and compression.
		/// </summary>
		protected virtual byte[] BeforeDeserializeHandler(byte[] input)
		{
			ICompresser uncompresser=CreateInstance(attribute.SupporterCompresserType) as ICompresser;			
			if(uncompresser==null)
				throw new ConfigurationException("CompresserType","not implement the interface ICompresser.");
			
			uncompresser.SetParams(false,attribute.SupporterCompresserParmas);
			
			IProtecter deprotecter=CreateInstance(attribute.SupporterProtecterType) as IProtecter;			
			if(deprotecter==null)
				throw new ConfigurationException("ProtecterType","not implement the interface IProtecter.");
			
			deprotecter.SetParams(false,attribute.SupporterProtecterParmas);						

			byte[] buffer=FormBase64(input);						
			
			securityExtensionPacker=new SecurityExtensionPacker();
			buffer=securityExtensionPacker.Unpack(buffer,uncompresser,deprotecter);						
	
			return buffer;
			
		}

		/// <summary>
		/// Without a per-method attribute, the initializer is a new attribute built from the loaded
		/// configuration.
		/// </summary>
		public override object GetInitializer(Type serviceType)
		{				
			return new SecurityExtensionAttribute();			
		}

		public override object GetInitializer(System.Web.Services.Protocols.LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
		{					
			return attribute;
		} 

		public override void Initialize(object initializer)
		{		
			attribute=(SecurityExtensionAttribute)initializer;
		} 
		
		/// <summary>
		/// Copies text from the source's current position; WriteLine adds a line break, which
		/// Base64 decoding ignores as whitespace. The writer is only flushed, not closed, so the
		/// target stays open.
		/// </summary>
		protected void Copy(Stream from,Stream to)
		{
			TextReader reader=new StreamReader(from);
			TextWriter writer=new StreamWriter(to);
			writer.WriteLine(reader.ReadToEnd());
			writer.Flush();
		}
		
		/// <summary>
		/// Writes from the start without trimming; callers set the length afterwards.
		/// </summary>
		protected void Copy(byte[] buffer,Stream to)
		{
			to.Position=0;
			to.Write(buffer,0,buffer.Length);			
		}
		
		protected object CreateInstance(Type type)
		{
			return Activator.CreateInstance(type);
		}					
		
		protected virtual byte[] ToBase64(byte[] input)
		{			
			return Encoding.ASCII.GetBytes(Convert.ToBase64String(input,0,input.Length));
		}
		
		protected virtual byte[] FormBase64(byte[] input)
		{		
			return Convert.FromBase64String(Encoding.ASCII.GetString(input,0,input.Length));
		}
	}
}
