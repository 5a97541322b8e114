// Stand-in for the partner's loyalty web service, which can't be had here. It answers, over
// HttpListener on this machine, the calls that PriraVikPointBankService makes, from the profiles
// and credentials in loyalty-data.json, and keeps its state in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LoyaltyStandIn
{
    public class Credentials
    {
        public string TokenHeaderName { get; set; }
        public string TokenHeaderValue { get; set; }
        public string GrantType { get; set; }
        public string ResponseType { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string MethodsHeaderName { get; set; }
        public string MethodsHeaderValue { get; set; }
    }

    public class StoredProfile
    {
        /// <summary>The reply body of the profile call, in the GetProfileByCardNumber shape.</summary>
        public JObject Profile { get; set; }
        public decimal Points { get; set; }
    }

    public class StoredOrder
    {
        public string ProfileId { get; set; }
        public string OrderId { get; set; }
        public string OrderStatus { get; set; }
        public string OrderStatusDate { get; set; }
        public decimal TotalPoints { get; set; }
        /// <summary>The PlaceOrderRequest body as received; null for the orders of the data file.</summary>
        public JObject Request { get; set; }
    }

    public class LoyaltyData
    {
        public string Prefix { get; set; }
        public Credentials Credentials { get; set; }
        /// <summary>The order status that cancels an order and gives its points back.</summary>
        public string CancelStatus { get; set; }
        public List<StoredProfile> Profiles { get; set; }
        public List<StoredOrder> Orders { get; set; }
    }

    public class LoyaltyService
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly object sync = new object();

        public LoyaltyService(string dataFile)
        {
            Data = JsonConvert.DeserializeObject<LoyaltyData>(File.ReadAllText(dataFile));
            listener.Prefixes.Add(Data.Prefix);
        }

        public LoyaltyData Data { get; private set; }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                using (HttpListenerResponse response = context.Response)
                {
                    int status = 200;
                    object body;
                    lock (sync)
                    {
                        body = Answer(context.Request, ref status);
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                    response.StatusCode = status;
                    response.ContentType = "application/json";
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        private static object Error(ref int status, int code, string errorCode, string message)
        {
            status = code;
            return new { ErrorCode = errorCode, Message = message };
        }

        private object Answer(HttpListenerRequest request, ref int status)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            Credentials expected = Data.Credentials;

            if (request.HttpMethod == "POST" && path.SequenceEqual(new[] { "api", "token" }))
            {
                Dictionary<string, string> form = body.Split('&').Select(pair => pair.Split(new[] { '=' }, 2))
                    .ToDictionary(pair => pair[0], pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "");
                string value;
                if (request.Headers[expected.TokenHeaderName] != expected.TokenHeaderValue
                    || !form.TryGetValue("grant_type", out value) || value != expected.GrantType
                    || !form.TryGetValue("response_type", out value) || value != expected.ResponseType
                    || !form.TryGetValue("username", out value) || value != expected.Username
                    || !form.TryGetValue("password", out value) || value != expected.Password)
                {
                    return Error(ref status, 401, "INVALID_CLIENT", "The client credentials are not valid.");
                }
                string token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                return new { AccessToken = token, token_type = "bearer", expires_in = 3600 };
            }

            string authorization = request.Headers[expected.MethodsHeaderName] ?? "";
            string prefix = expected.MethodsHeaderValue + " ";
            if (!authorization.StartsWith(prefix) || !tokens.Contains(authorization.Substring(prefix.Length)))
            {
                return Error(ref status, 401, "UNAUTHORIZED", "The access token is missing or not valid.");
            }

            // GET api/profiles/cardnumber/{card}
            if (request.HttpMethod == "GET" && path.Length == 4 && path[1] == "profiles" && path[2] == "cardnumber")
            {
                StoredProfile profile = Data.Profiles.FirstOrDefault(p => (string)p.Profile["CardNumber"] == path[3]);
                if (profile == null)
                {
                    return Error(ref status, 404, "PROFILE_NOT_FOUND", "No profile has card number " + path[3] + ".");
                }
                return profile.Profile;
            }

            StoredProfile owner = path.Length >= 4 && path[1] == "profiles"
                ? Data.Profiles.FirstOrDefault(p => (string)p.Profile["ProfileId"] == path[2]) : null;

            // GET api/profiles/{id}/balances
            if (request.HttpMethod == "GET" && path.Length == 4 && path[3] == "balances")
            {
                if (owner == null)
                {
                    return Error(ref status, 404, "PROFILE_NOT_FOUND", "No profile has id " + path[2] + ".");
                }
                return new
                {
                    ProfileId = path[2],
                    PointsBalance = new[] { new { PointAmount = owner.Points, PointTypeShortDescription = "Points", PointTypeId = "1", PointTypeCode = "PTS" } }
                };
            }

            // POST api/profiles/{id}/orders
            if (request.HttpMethod == "POST" && path.Length == 4 && path[3] == "orders")
            {
                if (owner == null)
                {
                    return Error(ref status, 404, "PROFILE_NOT_FOUND", "No profile has id " + path[2] + ".");
                }
                JObject order = JObject.Parse(body);
                decimal total = order["OrderDetails"].Sum(detail => (decimal)detail["TotalPointsPaid"]);
                if (total > owner.Points)
                {
                    return Error(ref status, 400, "INSUFFICIENT_POINTS", "The order needs " + total + " points and the balance is " + owner.Points + ".");
                }
                owner.Points -= total;
                var stored = new StoredOrder
                {
                    ProfileId = path[2],
                    OrderId = "ORD-" + (1001 + Data.Orders.Count),
                    OrderStatus = (string)order["OrderStatus"],
                    OrderStatusDate = DateTime.Now.ToString("s"),
                    TotalPoints = total,
                    Request = order
                };
                Data.Orders.Add(stored);
                return new { stored.OrderId, stored.ProfileId, stored.OrderStatus };
            }

            // PUT api/profiles/{id}/orders
            if (request.HttpMethod == "PUT" && path.Length == 4 && path[3] == "orders")
            {
                JObject update = JObject.Parse(body);
                StoredOrder order = Data.Orders.FirstOrDefault(o => o.ProfileId == path[2] && o.OrderId == (string)update["OrderId"]);
                if (order == null)
                {
                    return Error(ref status, 404, "ORDER_NOT_FOUND", "Profile " + path[2] + " has no order " + update["OrderId"] + ".");
                }
                if ((string)update["OrderStatus"] == Data.CancelStatus && order.OrderStatus != Data.CancelStatus)
                {
                    owner.Points += order.TotalPoints;
                }
                order.OrderStatus = (string)update["OrderStatus"];
                order.OrderStatusDate = (string)update["OrderStatusDate"];
                return new { order.ProfileId, order.OrderId, order.OrderStatus, order.OrderStatusDate };
            }

            return Error(ref status, 404, "NOT_FOUND", "No such call: " + request.HttpMethod + " " + request.Url.AbsolutePath);
        }
    }
}
