/*
 * Wraps each SOAP message so it travels as base64 text of a packed, compressed and protected
 * payload, and packs or unpacks passport data on the SoapMessage through PassportInfoPacker.
 * ChainStream puts a MemoryStream between the network stream and the serializer, and
 * ProcessMessage rewrites that buffer at each stage. Incoming text is decoded and unpacked before
 * deserialization, and the passport is read after it. Outgoing messages get a passport before
 * serialization and are packed and encoded after it, then copied to the real stream. Handler types
 * and parameters come from the SecurityExtensionAttribute given to Initialize, and state set in
 * one stage (passportInfo, errorOccur) is read by later stages of the same instance.
 */
using System;
using System.Web.Services.Protocols;
using System.IO;
using System.Configuration;
using System.Reflection;
using System.Text;
using DALVALIO.Component.SecurityExtension.PassportModule;
using log4net;

namespace DALVALIO.Component.SecurityExtension
{
	/// <summary>
	/// 安全扩展类
	/// </summary>
	public class SecurityExtension: SoapExtension
	{
		//日志
		static protected readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// oldStream is the stream passed to ChainStream, on the network side; newStream is the
		/// buffer that the serializer reads from and writes to.
		/// </summary>
		protected Stream oldStream;
		protected Stream newStream;
		protected SecurityExtensionAttribute attribute;
		protected SecurityExtensionPacker securityExtensionPacker;
		protected PassportInfoPacker passportInfoPacker;
		/// <summary>
		/// Set only on the server side in AfterDeserialize and handed to PackForServer in
		/// BeforeSerialize, so both stages must run on this same instance.
		/// </summary>
		protected PassportInfo passportInfo;
		protected Exception exception;

		//是否发生了错误，如果发生过异常，那么不处理直接扔出去
		protected bool errorOccur = false;
	
		/// <summary>
		/// Returning newStream makes the framework serialize into and deserialize from this buffer;
		/// the two streams are joined only by the Copy calls in ProcessMessage.
		/// </summary>
		public override Stream ChainStream(Stream stream)
		{
			oldStream = stream;

			//开辟一个新的stream
			newStream = new MemoryStream();

			return newStream;
		}

		public override void ProcessMessage(SoapMessage message)
		{
			byte[] bytes;
			// On a server the stages arrive as BeforeDeserialize, AfterDeserialize,
			// BeforeSerialize, AfterSerialize; on a client proxy the serialize pair comes first.
			switch (message.Stage)
			{
					//反序列化之前
				case SoapMessageStage.BeforeDeserialize:
					//复制流
					Copy(oldStream, newStream);
					//设置hearder可能会更改流的位置
					newStream.Position = 0;

					//将分发过来的xml文档转换为byte数组
					bytes = new byte[newStream.Length];
					newStream.Read(bytes, 0, (int)newStream.Length);

					try
					{
						//处理信息
						bytes = BeforeDeserializeHandler(bytes);
					}
					catch(Exception ex)
					{
						if(log.IsErrorEnabled)log.Error("deserialize exception",ex);
						errorOccur = true;
						exception = ex;
						throw ex;
					}

					//将转换后的byte数组再转换回xml文档
					Copy(bytes, newStream);
					// Copy(byte[],Stream) writes from position 0 without truncating, so SetLength
					// drops stale bytes: 400 bytes replaced by 250 would otherwise keep 150 old
					// ones. Rewinding lets the deserializer read from the start.
					newStream.SetLength(bytes.Length);
					newStream.Position = 0;
					break;

					//反序列化之后
				case SoapMessageStage.AfterDeserialize:
					//拆开Passport
					if(errorOccur)break;
					// Runs only when BeforeDeserialize succeeded for this message.
					try
					{
						AfterDeserializeHandler(message);
					}
					catch(Exception ex)
					{
						if(log.IsErrorEnabled)log.Error("unpack passport exception",ex);
						errorOccur = true;
						exception = ex;
						throw ex;
					}
					break;

				case SoapMessageStage.BeforeSerialize:

					if(errorOccur)break;
					try
					{
						BeforeSerializeHandler(message);
					}
					catch(Exception ex)
					{
						if(log.IsErrorEnabled)log.Error("pack passport exception",ex);
						errorOccur = true;
						exception = ex;
						throw ex;
					}
					break;

					//序列化之后
				case SoapMessageStage.AfterSerialize:

					// After an earlier failure the buffer is neither packed nor copied into
					// oldStream.
					if(errorOccur)return;

					// The serializer leaves newStream positioned at its end, so it is rewound
					// before being read in full.
					newStream.Position = 0;

					//将分发过来的xml文档转换为byte数组
					bytes = new byte[newStream.Length];
					newStream.Read(bytes, 0, (int)newStream.Length);

					try
					{
						//处理信息
						bytes = AfterSerializeHandler(bytes);
					}
					catch(Exception ex)
					{
						if(log.IsErrorEnabled)log.Error("serialize exception",ex);
						throw ex;
					}



					//将转换后的byte数组再转换回xml文档
					Copy(bytes, newStream);
					// Same truncate-and-rewind as in BeforeDeserialize, needed before newStream is
					// copied out as text.
					newStream.SetLength(bytes.Length);
					newStream.Position = 0;

					//链接回去
					Copy(newStream, oldStream);
					break;

					//其他阶段
				default:
					break;
			}
		}

		/// <summary>
		/// Builds the Supporter passporter, passing false to SetParams. The first
		/// SupporterPassportParmas element must be a boxed int (PassportLevel when loaded from
		/// configuration), or the unboxing cast throws InvalidCastException.
		/// </summary>
		protected virtual void AfterDeserializeHandler(SoapMessage message)
		{

			IPassporter passporter = CreateInstance(attribute.SupporterPassporterType) as IPassporter;
			if (passporter == null) throw new ConfigurationException("PassporterType", "not implement the interface IPassporter.");
			passporter.SetParams(false, attribute.SupporterPassportParmas);

			passportInfoPacker = new PassportInfoPacker();
			if(PortType.Client==attribute.Port)
			{
				passportInfoPacker.UnpackForClient(passporter,message,(int)attribute.SupporterPassportParmas[0]);
			}
			else
			{
				// Only the server keeps the unpacked passport, for use when the response is
				// packed.
				passportInfo = passportInfoPacker.UnpackForServer(passporter,message,(int)attribute.SupporterPassportParmas[0]);
			}
		}

		/// <summary>
		/// Builds the Sponsor passporter with true passed to SetParams; on the server the
		/// passportInfo read from the request goes into the response.
		/// </summary>
		protected virtual void BeforeSerializeHandler(SoapMessage message)
		{

			IPassporter passporter = CreateInstance(attribute.SponsorPassporterType) as IPassporter;
			if (passporter == null) throw new ConfigurationException("PassporterType", "not implement the interface IPassporter.");
			passporter.SetParams(true, attribute.SponsorPassportParmas);

			passportInfoPacker = new PassportInfoPacker();
			if(PortType.Client==attribute.Port)
			{
				passportInfoPacker.PackForClient(passporter,message,(int)attribute.SponsorPassportParmas[0]);
			}
			else
			{
				passportInfoPacker.PackForServer(passporter,message,(int)attribute.SponsorPassportParmas[0],passportInfo);
			}
		}

		/// <summary>
		/// The packer protects then compresses and prepends its header; the optional dump stores
		/// that binary, and base64 comes last so the wire carries ASCII text.
		/// </summary>
		protected virtual byte[] AfterSerializeHandler(byte[] input)
		{
			ICompresser compresser = CreateInstance(attribute.SponsorCompresserType) as ICompresser;
			if (compresser == null) throw new ConfigurationException("CompresserType", "not implement the interface ICompresser.");
			compresser.SetParams(true, attribute.SponsorCompresserParmas);

			IProtecter protecter = CreateInstance(attribute.SponsorProtecterType) as IProtecter;
			if (protecter == null) throw new ConfigurationException("ProtecterType", "not implement the interface IProtecter.");
			protecter.SetParams(true, attribute.SponsorProtecterParmas);

			securityExtensionPacker = new SecurityExtensionPacker();
			// The Port value is stored as the direction byte of the packed header.
			byte[] buffer = securityExtensionPacker.Pack(input,(int)attribute.Port,compresser,  protecter);

			//dump debug info 
			string outputDirectory = ConfigurationSettings.AppSettings["SecurityExtensionDebugOutputDirectory"];
			if(outputDirectory != null)
			{
				// Gives a name such as "14-05-09_Server_AfterSerialize.txt"; FileMode.Create
				// overwrites an earlier dump from the same second and port.
				outputDirectory = Path.Combine(outputDirectory,System.DateTime.Now.ToString("HH-mm-ss") + "_"+attribute.Port+"_AfterSerialize.txt");
				FileStream fs = new FileStream(outputDirectory,FileMode.Create);
				fs.Write(buffer,0,buffer.Length);
				fs.Close();
			}


			buffer = ToBase64(buffer);
			return buffer;
		}

		/// <summary>
		/// Mirrors AfterSerializeHandler in reverse: base64 decoding, optional dump, then
		/// unpacking, with false passed to SetParams on the Supporter side.
		/// </summary>
		protected virtual byte[] BeforeDeserializeHandler(byte[] input)
		{
			ICompresser compresser = CreateInstance(attribute.SupporterCompresserType) as ICompresser;
			if (compresser == null) throw new ConfigurationException("CompresserType", "not implement the interface ICompresser.");
			compresser.SetParams(false, attribute.SupporterCompresserParmas);

			IProtecter protecter = CreateInstance(attribute.SupporterProtecterType) as IProtecter;
			if (protecter == null) throw new ConfigurationException("ProtecterType", "not implement the interface IProtecter.");
			protecter.SetParams(false, attribute.SupporterProtecterParmas);


			// Decoded before the dump, so this file holds the same packed binary form as the
			// AfterSerialize dump.
			byte[] buffer = FormBase64(input);
			//dump debug info 
			string outputDirectory = ConfigurationSettings.AppSettings["SecurityExtensionDebugOutputDirectory"];
			if(outputDirectory != null)
			{
				outputDirectory = Path.Combine(outputDirectory,System.DateTime.Now.ToString("HH-mm-ss") + "_"+attribute.Port+"_BeforeDeserialize.txt");
				FileStream fs = new FileStream(outputDirectory,FileMode.Create);
				fs.Write(buffer,0,buffer.Length);
				fs.Close();
			}

			securityExtensionPacker = new SecurityExtensionPacker();
			buffer = securityExtensionPacker.Unpack(buffer, compresser, protecter);
			return buffer;
		}

	    /// <summary>
	    /// The return value comes back later as the initializer passed to Initialize. Registered
	    /// from configuration there is no attribute: one is read from the configuration, on the
	    /// client port for a client proxy and on the server port for a service.
	    /// </summary>
	    public override object GetInitializer(Type serviceType)
	    {
	      SecurityExtensionAttribute initializer = new SecurityExtensionAttribute();
	      if (!typeof(SoapHttpClientProtocol).IsAssignableFrom(serviceType)) initializer.Port = PortType.Server;
	      return initializer;
	    }

	    /// <summary>
	    /// For a method carrying the attribute, that same instance is used: configuration defaults
	    /// loaded by its constructor, then overridden by any properties it sets.
	    /// </summary>
	    public override object GetInitializer(LogicalMethodInfo methodInfo,
	      SoapExtensionAttribute attribute)
	    {
	      return attribute;
	    }

		public override void Initialize(object initializer)
		{
			// Throws InvalidCastException if the initializer is not a SecurityExtensionAttribute.
			attribute = (SecurityExtensionAttribute)initializer;
		}


		/// <summary>
		/// Reads the whole source as text and writes it at the target's current position, with a
		/// line break added by WriteLine; the writer is flushed rather than disposed, which keeps
		/// the target stream open.
		/// </summary>
		protected void Copy(Stream from, Stream to)
		{
			TextReader reader = new StreamReader(from);
			TextWriter writer = new StreamWriter(to);
			writer.WriteLine(reader.ReadToEnd());
			writer.Flush();
		}

		protected void Copy(byte[] buffer,Stream to)
		{
            to.Position = 0;
			to.Write(buffer, 0, buffer.Length);
		}


		/// <summary>
		/// The type needs a public parameterless constructor; a null type makes Activator throw
		/// ArgumentNullException.
		/// </summary>
		protected object CreateInstance(Type type)
		{
			return Activator.CreateInstance(type);
		}

		/// <summary>
		/// Three input bytes become four ASCII characters.
		/// </summary>
		protected virtual byte[] ToBase64(byte[] input)
		{
			return Encoding.ASCII.GetBytes(Convert.ToBase64String(input));
		}

		/// <summary>
		/// Input must be valid base64 text, or Convert throws FormatException.
		/// </summary>
		protected virtual byte[] FormBase64(byte[] input)
		{
			return Convert.FromBase64String(Encoding.ASCII.GetString(input));
		}

	}
}
