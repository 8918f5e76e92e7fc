// Stand-in for the service's backend API (see StubApi): runs it until stopped.
// Arguments: --port N (default 5443), --unverified-emails (new accounts stay unverified).
using JalbeRel.Stubs.Api;

var port = args.SkipWhile(arg => arg != "--port").Skip(1).Select(int.Parse).DefaultIfEmpty(5443).First();
var app = StubApi.Build(new StubState(newAccountsVerified: !args.Contains("--unverified-emails")), port);
await app.RunAsync();
