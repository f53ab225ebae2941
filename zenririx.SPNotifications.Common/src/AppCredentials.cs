/*
 * Holds an application's client id, client secret, tenant id and scope as private strings, exposed
 * through pairs of same-named methods: the parameterless overload returns the value and the
 * one-argument overload replaces it. The parameterless constructor leaves all four values null
 * until their setters are called.
 */
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Holds the credentials of an application.
/// </summary>
internal sealed class AppCredentials
{
    /// <summary>
    /// Each field stays null until its setter overload is called; the getters return it unchanged.
    /// </summary>
    private string clientId;
    private string clientSecret;
    private string tenantId;
    private string scope;

    /// <summary>
    /// Initializes a new instance of the <see cref="AppCredentials"/> class.
    /// </summary>
    public AppCredentials()
    {
    }

    /// <summary>
    /// Gets the client id.
    /// </summary>
    /// <returns>The client id</returns>
    public string ClientId()
    {
        return clientId;
    }

    /// <summary>
    /// Sets the client id.
    /// </summary>
    /// <param name="value">The client id</param>
    public void ClientId(string value)
    {
        clientId = value;
    }

    /// <summary>
    /// Gets the client secret.
    /// </summary>
    /// <returns>The client secret</returns>
    public string ClientSecret()
    {
        return clientSecret;
    }

    /// <summary>
    /// Sets the client secret.
    /// </summary>
    /// <param name="value">The client secret</param>
    public void ClientSecret(string value)
    {
        clientSecret = value;
    }

    /// <summary>
    /// Gets the tenant id.
    /// </summary>
    /// <returns>The tenant id</returns>
    public string TenantId()
    {
        return tenantId;
    }

    /// <summary>
    /// Sets the tenant id.
    /// </summary>
    /// <param name="value">The tenant id</param>
    public void TenantId(string value)
    {
        tenantId = value;
    }

    /// <summary>
    /// Gets the scope.
    /// </summary>
    /// <returns>The scope</returns>
    public string Scope()
    {
        return scope;
    }

    /// <summary>
    /// Sets the scope.
    /// </summary>
    /// <param name="value">The scope</param>
    public void Scope(string value)
    {
        scope = value;
    }
}
