using System.ServiceModel;

namespace MelsaTra.fleetService
{
	/// <summary>
	/// The fleet web service's contract (Service1.svc, SOAP 1.1); every operation answers a string.
	/// </summary>
	[ServiceContract(Namespace = "http://tempuri.org/")]
	public interface IService1
	{
		[OperationContract]
		string getConsumerKey(string username, string password, string appName, string os, string pushDeviceId);

		[OperationContract]
		string getLocations(string key);

		[OperationContract]
		string AddNotification(string key, double lat, double lon, double met, string equipment, string equipmentId);

		[OperationContract]
		string changePushToken(string key, string os, string token);
	}
}
