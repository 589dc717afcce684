using Microsoft.AspNetCore.Mvc;
using Models.Response;

namespace TicketsystemAPI.Tests;

public class QueryResponseTests
{
    [Fact]
    public void ResponseTypesMapToTheDocumentedStatusAndFailuresCanHideTheirMessage()
    {
        // Each pair fixes the HTTP status a response type maps to. A login error answers 404, not
        // 401, and a licence limit answers 403.
        var statuses = new (QueryResponse<object> Response, int Status)[]
        {
            (new QueryResponse<object>(ResponseType.success, "x"), 200),
            (new QueryResponse<object>(ResponseType.Created, "x"), 201),
            (new QueryResponse<object>(false, ResponseType.loginError, "falsch"), 404),
            (new QueryResponse<object>(false, ResponseType.licenseLimit, "voll"), 403),
            (new QueryResponse<object>(false, ResponseType.databaseError, "db"), 500),
        };
        foreach (var (response, status) in statuses)
        {
            Assert.Equal(status, ((ObjectResult)response.handleQueryResponse()).StatusCode);
        }

        // With false, the failure text must not appear anywhere in the serialized body, so the
        // path given as message is checked against the whole value.
        var hidden = (ObjectResult)new QueryResponse<object>(false, ResponseType.runtimeError, "/geheimer/pfad").handleQueryResponse(false);
        Assert.DoesNotContain("/geheimer/pfad", System.Text.Json.JsonSerializer.Serialize(hidden.Value));
    }
}
