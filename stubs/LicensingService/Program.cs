// Stand-in for the maker's licensing web service, which can't be had here. It keeps customers,
// jobs and users in memory, starting empty, and answers every LicensingClient call. It stands for
// a licence server, so it grants no licence: every sign-in is refused. The setting
// StorageConnection (command line --StorageConnection=... or environment) is the blob storage
// connection string it gives each customer stored without one; /mime-types.xml is a mime list.
// Start: dotnet run --project stubs/LicensingService -- --urls http://127.0.0.1:<port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using RALRIRO.Licensing.Stdlib;

var app = WebApplication.CreateBuilder(args).Build();
var storage = app.Configuration["StorageConnection"];

var gate = new object();
var customers = new Dictionary<string, Customer>();
var jobs = new Dictionary<string, Job>();
var users = new Dictionary<string, User>();

IResult Locked(Func<object> read) { lock (gate) return Results.Json(read()); }
IResult One<T>(Dictionary<string, T> map, string id) { lock (gate) return map.TryGetValue(id, out var x) ? Results.Json(x) : Results.NotFound(); }
T[] Named<T>(IEnumerable<T> items, string[] names, Func<T, string> name) => items.Where(x => names?.Contains(name(x)) == true).ToArray();

AuthenticateResponse Refuse(string mac) => new AuthenticateResponse(mac)
{
	Result = LicensingResult.LicenceUnavailable,
	ErrorMessage = "This stand-in licensing service grants no licence"
};
app.MapPost("/auth/borrow-id", (BorrowIdAuthenticateRequest r) => Refuse(r.Mac));
app.MapPost("/auth/name", (NameAuthenticateRequest r) => Refuse(r.Mac));
app.MapPost("/auth/free", (FreeLicenceRequest r) => Refuse(r.Mac));

app.MapPost("/auth/return-id", (ReturnIdRequest r) => Locked(() =>
{
	if (!users.TryGetValue(r.Id ?? "", out var user))
		return new AuthenticateResponse(r.Mac) { Result = LicensingResult.IdNotFound, ErrorMessage = $"Id '{r.Id}' not found" };
	user.LoginCount = Math.Max(0, (user.LoginCount ?? 0) - 1);
	return new AuthenticateResponse(r.Mac) { Result = LicensingResult.Success, Id = user.Id, UserName = user.Name, LoginCount = user.LoginCount };
}));
app.MapPost("/account/password", (ChangePasswordRequest r) => Locked(() =>
{
	if (!users.TryGetValue(r.UserId ?? "", out var user))
		return new ErrorResponse((int)LicensingResult.IdNotFound, $"Id '{r.UserId}' not found");
	if (user.Psw != r.OldPassword)
		return new ErrorResponse((int)LicensingResult.BadPassword, "Old password does not match");
	user.Psw = r.NewPassword;
	return new ErrorResponse((int)LicensingResult.Success, "Password changed");
}));
app.MapPost("/account/update", (UpdateAccountRequest r) => Locked(() =>
{
	if (!users.TryGetValue(r.UserId ?? "", out var user))
		return new ErrorResponse((int)LicensingResult.IdNotFound, $"Id '{r.UserId}' not found");
	(user.Name, user.Comment, user.Email) = (r.UserName, r.Comment, r.Email);
	return new ErrorResponse((int)LicensingResult.Success, "Account updated");
}));

app.MapGet("/organisation", () => Locked(() => customers.Values.OrderBy(c => c.Name).Select(c => new OrganisationNode
{
	DocType = CosmosDocumentType.Customer, Id = c.Id, Name = c.Name, DisplayName = c.DisplayName, Inactive = c.Inactive,
	Children = jobs.Values.Where(j => j.CustomerId == c.Id).OrderBy(j => j.Name).Select(j => new OrganisationNode
	{
		DocType = CosmosDocumentType.Job, Id = j.Id, Name = j.Name, DisplayName = j.DisplayName, Inactive = j.Inactive
	}).ToArray()
}).ToArray()));

app.MapGet("/customers", () => Locked(() => customers.Values.ToArray()));
app.MapGet("/jobs", () => Locked(() => jobs.Values.ToArray()));
app.MapGet("/users", () => Locked(() => users.Values.ToArray()));
app.MapGet("/customers/{id}", (string id) => One(customers, id));
app.MapGet("/jobs/{id}", (string id) => One(jobs, id));
app.MapGet("/users/{id}", (string id) => One(users, id));
app.MapPost("/users/multi", (MultiGetRequest r) => Locked(() => r.Ids.Where(users.ContainsKey).Select(id => users[id]).ToArray()));
app.MapGet("/customers/by-name/{name}", (string name) => Locked(() => customers.Values.Where(c => c.Name == name).ToArray()));
app.MapGet("/customers/{id}/jobs", (string id) => Locked(() => jobs.Values.Where(j => j.CustomerId == id).ToArray()));
app.MapGet("/customers/{id}/users", (string id) => Locked(() =>
	customers.TryGetValue(id, out var c) ? users.Values.Where(u => u.CloudCustomerNames?.Contains(c.Name) == true).ToArray() : new User[0]));
app.MapGet("/jobs/{id}/users", (string id) => Locked(() =>
	jobs.TryGetValue(id, out var j) ? users.Values.Where(u => u.JobNames?.Contains(j.Name) == true).ToArray() : new User[0]));
app.MapGet("/users/{id}/jobs", (string id) => Locked(() =>
	users.TryGetValue(id, out var u) ? Named(jobs.Values, u.JobNames, j => j.Name) : new Job[0]));
app.MapGet("/users/{id}/customers", (string id) => Locked(() =>
	users.TryGetValue(id, out var u) ? Named(customers.Values, u.CloudCustomerNames, c => c.Name) : new Customer[0]));

app.MapPut("/customers", (Customer c) => Locked(() =>
{
	c.StorageKey ??= storage;
	return new UpsertResult<Customer> { Item = customers[c.Id] = c };
}));
app.MapPut("/jobs", (Job j) => Locked(() => new UpsertResult<Job> { Item = jobs[j.Id] = j }));
app.MapPut("/users", (User u) => Locked(() => new UpsertResult<User> { Item = users[u.Id] = u }));
app.MapDelete("/customers/{id}", (string id) => Locked(() => customers.Remove(id)));
app.MapDelete("/jobs/{id}", (string id) => Locked(() => jobs.Remove(id)));
app.MapDelete("/users/{id}", (string id) => Locked(() => users.Remove(id)));

IResult JobUser(string jobId, string userId, bool connect)
{
	lock (gate)
	{
		if (!jobs.TryGetValue(jobId, out var job) || !users.TryGetValue(userId, out var user))
			return Results.NotFound();
		var others = (user.JobNames ?? new string[0]).Where(n => n != job.Name);
		user.JobNames = (connect ? others.Append(job.Name) : others).ToArray();
		return Results.Ok();
	}
}
app.MapPost("/jobs/{jobId}/users/{userId}", (string jobId, string userId) => JobUser(jobId, userId, true));
app.MapDelete("/jobs/{jobId}/users/{userId}", (string jobId, string userId) => JobUser(jobId, userId, false));

app.MapGet("/mime-types.xml", () => Results.File(Path.Combine(AppContext.BaseDirectory, "mime-types.xml"), "application/xml"));

app.Run();
