/*
 * Posts the customer's details, together with machine and user identifiers, as JSON to a license
 * endpoint and turns the reply into a LicenseResult. An empty reply, one not shaped like JSON, or
 * one that fails to parse becomes a failure quoting the HTTP status. A parsed reply gets a message
 * filled in for error statuses, is rejected when a valid license carries another product code, and
 * otherwise reports success only when both of its flags are set.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NASCom.Services;

public sealed class LicenseService
{
    private const string ProductCode = "NCOM";
    private const string Endpoint = "https://zalbedex.example/api/license/validate.php";
    /// <summary>
    /// Timeouts and network errors from the post are not caught in AuthenticateAsync and reach the
    /// caller.
    /// </summary>
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(20) };

    public async Task<LicenseResult> AuthenticateAsync(string customerName, string email, string serialKey)
    {
        var response = await _httpClient.PostAsJsonAsync(Endpoint, new
        {
            username = email.Trim(),
            password = serialKey.Trim(),
            email = email.Trim(),
            full_name = customerName.Trim(),
            machine_id = Environment.MachineName + "-NASCom",
            device_name = Environment.MachineName,
            client_id = $"{Environment.UserDomainName}\\{Environment.UserName}@{Environment.MachineName}",
            app_version = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "1.0.0"
        });

        try
        {
            var rawResponse = await response.Content.ReadAsStringAsync();
            var trimmed = rawResponse.TrimStart();

            // After leading whitespace, the body must begin with an object or array brace. An
            // array still fails the record parse below and ends in the JsonException branch.
            if (string.IsNullOrWhiteSpace(rawResponse) || (!trimmed.StartsWith('{') && !trimmed.StartsWith('[')))
            {
                var message = $"Der Lizenzserver hat keine gültige JSON-Antwort geliefert (HTTP {(int)response.StatusCode}).";
                return new LicenseResult(false, message, null, null);
            }

            LicenseResult? result;
            try
            {
                result = JsonSerializer.Deserialize<LicenseResult>(rawResponse);
            }
            catch (JsonException)
            {
                return new LicenseResult(false, $"Der Lizenzserver hat eine ungültige JSON-Antwort geliefert (HTTP {(int)response.StatusCode}).", null, null);
            }

            result ??= new LicenseResult(false, "Der Lizenzserver hat keine gültige Antwort geliefert.", null, null);
            // This return keeps the server's Success and LicenseValid values as sent and skips the
            // product-code and combined-flag steps below.
            if (!response.IsSuccessStatusCode && string.IsNullOrWhiteSpace(result.Message))
            {
                return result with { Message = $"Der Lizenzserver meldete HTTP {(int)response.StatusCode}." };
            }
            if (result.LicenseValid && !string.Equals(result.ProductCode, ProductCode, StringComparison.OrdinalIgnoreCase))
            {
                return result with { Success = false, Message = "Der Lizenzschlüssel gehört nicht zu NASCom." };
            }
            // For example, success true with license_valid false yields Success false, and the
            // server's message is kept.
            return result with { Success = result.Success && result.LicenseValid };
        }
        finally
        {
            response.Dispose();
        }
    }
}

/// <summary>
/// license_valid and product_code default to false and null when the reply omits them, so such a
/// reply ends with Success false.
/// </summary>
public sealed record LicenseResult(
    [property: JsonPropertyName("success")] bool Success,
    [property: JsonPropertyName("message")] string Message,
    [property: JsonPropertyName("licensed_to")] string? LicensedTo,
    [property: JsonPropertyName("valid_until")] DateTimeOffset? ValidUntil,
    [property: JsonPropertyName("license_valid")] bool LicenseValid = false,
    [property: JsonPropertyName("product_code")] string? ProductCode = null);
