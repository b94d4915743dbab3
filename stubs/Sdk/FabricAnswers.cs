// Stand-in for Fabric Answers (Fabric.Answers): logs each event with Debug.Log and keeps it in Answers.Events.
using System.Collections.Generic;
using System.Linq;

namespace Fabric.Answers
{
	public class AnswersEvent
	{
		public string Name;
		// The event's own values (null ones left out) and its custom attributes.
		public Dictionary<string, object> Attributes;
	}

	public static class Answers
	{
		public static readonly List<AnswersEvent> Events = new List<AnswersEvent>();

		public static void LogAddToCart(decimal? itemPrice, string currency, string itemName, string itemType, string itemId, Dictionary<string, object> customAttributes)
		{
			Log("AddToCart", customAttributes, "itemPrice", itemPrice, "currency", currency, "itemName", itemName, "itemType", itemType, "itemId", itemId);
		}

		public static void LogStartCheckout(decimal? totalPrice, string currency, int? itemCount, Dictionary<string, object> customAttributes)
		{
			Log("StartCheckout", customAttributes, "totalPrice", totalPrice, "currency", currency, "itemCount", itemCount);
		}

		public static void LogPurchase(decimal? price, string currency, bool? success, string itemName, string itemType, string itemId, Dictionary<string, object> customAttributes)
		{
			Log("Purchase", customAttributes, "price", price, "currency", currency, "success", success, "itemName", itemName, "itemType", itemType, "itemId", itemId);
		}

		public static void LogSignUp(string method, bool? success, Dictionary<string, object> customAttributes)
		{
			Log("SignUp", customAttributes, "method", method, "success", success);
		}

		public static void LogLogin(string method, bool? success, Dictionary<string, object> customAttributes)
		{
			Log("Login", customAttributes, "method", method, "success", success);
		}

		public static void LogLevelStart(string level, Dictionary<string, object> customAttributes)
		{
			Log("LevelStart", customAttributes, "level", level);
		}

		public static void LogLevelEnd(string level, double? score, bool? success, Dictionary<string, object> customAttributes)
		{
			Log("LevelEnd", customAttributes, "level", level, "score", score, "success", success);
		}

		// namesAndValues: name, value, name, value, …
		static void Log(string name, Dictionary<string, object> customAttributes, params object[] namesAndValues)
		{
			Dictionary<string, object> attributes = new Dictionary<string, object>();
			for (int i = 0; i < namesAndValues.Length; i += 2)
			{
				if (namesAndValues[i + 1] != null) attributes[(string)namesAndValues[i]] = namesAndValues[i + 1];
			}
			if (customAttributes != null)
			{
				foreach (KeyValuePair<string, object> pair in customAttributes) attributes[pair.Key] = pair.Value;
			}
			// Events stay in this in-memory list and the Unity console; the real Answers sends
			// them to its servers, and nothing is sent here.
			Events.Add(new AnswersEvent { Name = name, Attributes = attributes });
			UnityEngine.Debug.Log("Answers: " + name + " {" + string.Join(", ", attributes.Select(p => p.Key + "=" + p.Value)) + "}");
		}
	}
}
