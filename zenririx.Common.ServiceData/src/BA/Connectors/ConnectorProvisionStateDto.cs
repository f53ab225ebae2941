/*
 * Models a tenant's connector provisioning snapshot. ConnectorProvisionStateDto carries the tenant
 * id, backend version and generation time, plus a list of ConnectorProvisionState entries. Each
 * entry names a connector, may link it to a solution and carries a trust flag. Each entry can
 * render itself as a label, and the container can pick out the entries that are not trusted.
 */
using System;
using System.Collections.Generic;

namespace zenririx.Common.ServiceData.BA.Connectors
{
    public class ConnectorProvisionState
    {
        private string _connectorName;
        public string ConnectorName
        {
            get { return _connectorName; }
            set { _connectorName = value; }
        }
        private Guid _solutionId;
        public Guid SolutionId
        {
            get { return _solutionId; }
            set { _solutionId = value; }
        }
        private bool _isSolutionRelated;
        public bool IsSolutionRelated
        {
            get { return _isSolutionRelated; }
            set { _isSolutionRelated = value; }
        }
        private bool _isTrusted;
        public bool IsTrusted
        {
            get { return _isTrusted; }
            set { _isTrusted = value; }
        }

        /// <summary>
        /// SolutionId appears in the text only when IsSolutionRelated is true; otherwise it is left
        /// out, whatever its value. Note the differing capitalisation: connector "X" unrelated
        /// gives "Catalog entry 'X'", while related gives "Catalog Entry 'X' referenced from
        /// solution {guid}".
        /// </summary>
        public string Describe()
        {
                if (!IsSolutionRelated)
                    return String.Format("Catalog entry '{0}'", ConnectorName);

                  return String.Format("Catalog Entry '{0}' referenced from solution {1}", ConnectorName, SolutionId);
        }
    }

    public class ConnectorProvisionStateDto
    {
        private Guid _tenantId;
        public Guid TenantId
        {
            get { return _tenantId; }
            set { _tenantId = value; }
        }
        private String _backendVersion;
        public String BackendVersion
        {
            get { return _backendVersion; }
            set { _backendVersion = value; }
        }
        private DateTime _generatedUtc;
        public DateTime GeneratedUtc
        {
            get { return _generatedUtc; }
            set { _generatedUtc = value; }
        }
        private List<ConnectorProvisionState> _connectors;
        public List<ConnectorProvisionState> Connectors
        {
            get { return _connectors; }
            set { _connectors = value; }
        }

        public ConnectorProvisionStateDto()
        {
            // Starts with an empty list, so Untrusted can loop without a null check as long as the
            // setter is never given null.
            Connectors = new List<ConnectorProvisionState>();
        }

        /// <summary>
        /// Returns a new list of entries whose IsTrusted is false, kept in their stored order; the
        /// stored list itself is not modified.
        /// </summary>
        public List<ConnectorProvisionState> Untrusted()
        {
            var untrusted = new List<ConnectorProvisionState>();
            foreach (var cat in Connectors)
            {
                if (!cat.IsTrusted)
                    untrusted.Add(cat);
            }

            return untrusted;
        }


    }

}
