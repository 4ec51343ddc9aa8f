// Stand-in for the DALBEREX points service, which can't be had here. It serves what the plug-in's
// settings name: the token call, the profile by account number, the balance by ProfileId, the
// rewards order and its cancel. Its members come from members.json beside it; balances and orders
// are kept in memory while it runs. Run it with `mono PointsService.exe [port]`, or start it
// in-process with Start(port).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace PointsService
{
    public class Member
    {
        public string AccountNumber { get; set; }
        public string ProfileId { get; set; }
        public string ProgramCode { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string AddressLine1 { get; set; }
        public string City { get; set; }
        public string StateCode { get; set; }
        public string PostalCode { get; set; }
        public string CountryCode { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public decimal? Points { get; set; }
        public decimal? PoolingPoints { get; set; }
    }

    public class ServiceData
    {
        public string ApiKeyHeader { get; set; }
        public string ApiKey { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public List<Member> Members { get; set; }
    }

    public class OrderLine
    {
        public string CategoryCode { get; set; }
        public int VariablePoint { get; set; }
        public Dictionary<string, object> JsonExternalData { get; set; }
    }

    public class Order
    {
        public string OrderId { get; set; }
        public string ProfileId { get; set; }
        public List<OrderLine> OrderDetails { get; set; }
        public bool FromPooling { get; set; }
        public bool Cancelled { get; set; }
    }

    /// <summary>
    /// A refusal: answered with its HTTP status and the service's error body.
    /// </summary>
    class Refusal : Exception
    {
        public int Status;
        public object Body;

        public Refusal(int status, string errorCode, string message, params string[] fieldErrors) : base(message)
        {
            Status = status;
            var body = new Dictionary<string, object> { { "ErrorCode", errorCode }, { "Message", message } };
            if (fieldErrors.Length > 0)
                body["ModelState"] = fieldErrors.Select(e => new { Message = e }).ToList();
            Body = body;
        }
    }

    public class DALBEREXService
    {
        const string ProgramHeader = "program";

        readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        readonly ServiceData data;
        readonly HashSet<string> tokens = new HashSet<string>();
        readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Orders placed since start, by OrderId.
        /// </summary>
        public Dictionary<string, Order> Orders { get; } = new Dictionary<string, Order>();

        public DALBEREXService(string dataFile)
        {
            data = serializer.Deserialize<ServiceData>(File.ReadAllText(dataFile));
        }

        public void Start(int port)
        {
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5701;
            new DALBEREXService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "members.json")).Start(port);
            Console.WriteLine("DALBEREX points service stand-in listening on http://localhost:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                Answer(context);
            }
        }

        void Answer(HttpListenerContext context)
        {
            int status = 200;
            object body;
            try
            {
                string text;
                using (var reader = new StreamReader(context.Request.InputStream))
                    text = reader.ReadToEnd();
                lock (this)
                    body = Route(context.Request, text);
            }
            catch (Refusal refusal)
            {
                status = refusal.Status;
                body = refusal.Body;
            }
            catch (Exception ex)
            {
                status = 400;
                body = new Refusal(400, "BAD_REQUEST", ex.Message).Body;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(serializer.Serialize(body));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.Headers["CorrelationId"] = Guid.NewGuid().ToString();
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        object Route(HttpListenerRequest request, string body)
        {
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            bool post = request.HttpMethod == "POST";
            if (post && path.Length == 1 && path[0] == "token")
                return CreateToken(request, body);

            string authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ") || !tokens.Contains(authorization.Substring(7)))
                throw new Refusal(401, "UNAUTHORIZED", "The bearer token is missing or unknown.");

            // api/profiles/account/{accountNumber}, api/profiles/{profileId}/balance,
            // api/profiles/{profileId}/rewards and api/profiles/{profileId}/orders/cancel
            if (path.Length < 4 || path[0] != "api" || path[1] != "profiles")
                throw new Refusal(404, "NOT_FOUND", "No such resource.");
            string route = string.Join("/", path.Skip(3));
            if (!post && path[2] == "account" && path.Length == 4)
                return Profile(Find(request, m => m.AccountNumber == path[3], "account number " + path[3]));
            Member member = Find(request, m => m.ProfileId == path[2], "ProfileId " + path[2]);
            if (!post && route == "balance")
                return Balance(member);
            if (post && route == "rewards")
                return Redeem(member, serializer.Deserialize<Order>(body));
            if (post && route == "orders/cancel")
                return Cancel(member, serializer.Deserialize<Order>(body));
            throw new Refusal(404, "NOT_FOUND", "No such resource.");
        }

        object CreateToken(HttpListenerRequest request, string body)
        {
            if (request.Headers[data.ApiKeyHeader] != data.ApiKey)
                throw new Refusal(401, "INVALID_CLIENT", "The client key is missing or wrong.");
            var form = body.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "");
            string value;
            if (!form.TryGetValue("grant_type", out value) || value != "password")
                throw new Refusal(400, "UNSUPPORTED_GRANT_TYPE", "Only the password grant is served.");
            if (!form.TryGetValue("username", out value) || value != data.Username
                || !form.TryGetValue("password", out value) || value != data.Password)
                throw new Refusal(401, "INVALID_GRANT", "The user name or password is wrong.");
            string token = Guid.NewGuid().ToString("N");
            tokens.Add(token);
            return new { AccessToken = token, token_type = "bearer", expires_in = 3600, Success = true };
        }

        Member Find(HttpListenerRequest request, Func<Member, bool> match, string what)
        {
            Member member = data.Members.FirstOrDefault(match);
            if (member == null)
                throw new Refusal(404, "PROFILE_NOT_FOUND", "No profile has " + what + ".");
            if (request.Headers[ProgramHeader] != member.ProgramCode)
                throw new Refusal(403, "PROGRAM_MISMATCH", "The profile is not in program " + request.Headers[ProgramHeader] + ".");
            return member;
        }

        object Profile(Member m)
        {
            return new
            {
                m.ProfileId,
                m.ProgramCode,
                m.FirstName,
                m.LastName,
                Addresses = new[] { new { m.ProfileId, m.AddressLine1, m.City, m.StateCode, m.PostalCode, m.CountryCode, IsPreferred = true } }.Where(a => a.AddressLine1 != null),
                Phones = new[] { new { PhoneNumber = m.Phone, IsPreferred = true } }.Where(p => p.PhoneNumber != null),
                Emails = new[] { new { EmailAddress = m.Email, IsPreferred = true } }.Where(e => e.EmailAddress != null),
                JsonExternalData = new { m.AccountNumber }
            };
        }

        object Balance(Member m)
        {
            return new
            {
                m.ProfileId,
                CanRedeem = true,
                PointsBalance = new[] { new { PointAmount = m.Points, PointTypeCode = "PTS" } }.Where(b => b.PointAmount != null),
                PoolingPointsBalance = m.PoolingPoints == null ? null : new[] { new { PointAmount = m.PoolingPoints.Value, PointTypeCode = "PTS" } }
            };
        }

        /// <summary>
        /// Takes the order's points off the pooling balance where the member has a positive one,
        /// else off the points balance.
        /// </summary>
        object Redeem(Member m, Order order)
        {
            var lines = order.OrderDetails ?? new List<OrderLine>();
            var fieldErrors = lines.Where(l => l.VariablePoint <= 0).Select(l => "VariablePoint must be greater than 0.").ToList();
            if (lines.Count == 0)
                fieldErrors.Add("OrderDetails must hold at least one line.");
            if (fieldErrors.Count > 0)
                throw new Refusal(400, "INVALID_ORDER", "The order is not valid.", fieldErrors.ToArray());
            decimal points = lines.Sum(l => (decimal)l.VariablePoint);
            order.FromPooling = m.PoolingPoints > 0;
            if (points > (order.FromPooling ? m.PoolingPoints.Value : m.Points ?? 0))
                throw new Refusal(400, "INSUFFICIENT_POINTS", "The points balance does not cover the order.");
            if (order.FromPooling)
                m.PoolingPoints -= points;
            else
                m.Points -= points;
            order.OrderId = Guid.NewGuid().ToString();
            order.ProfileId = m.ProfileId;
            Orders[order.OrderId] = order;
            return new { order.OrderId, m.ProfileId, TotalPointsPaid = points };
        }

        object Cancel(Member m, Order request)
        {
            Order order;
            if (request.OrderId == null || !Orders.TryGetValue(request.OrderId, out order) || order.ProfileId != m.ProfileId)
                throw new Refusal(404, "ORDER_NOT_FOUND", "No order " + request.OrderId + " for this profile.");
            if (order.Cancelled)
                throw new Refusal(409, "ORDER_ALREADY_CANCELLED", "Order " + order.OrderId + " is already cancelled.");
            decimal points = order.OrderDetails.Sum(l => (decimal)l.VariablePoint);
            if (order.FromPooling)
                m.PoolingPoints += points;
            else
                m.Points += points;
            order.Cancelled = true;
            return new { order.OrderId, OrderStatus = "CANCELLED" };
        }
    }
}
