/*
 * Identifies the order instance to terminate by solution Guid and integer Id.
 */
using System;

namespace zenririx.Common.ServiceData.SolutionManagement;

public class TerminateOrderInstanceModel
{
    public Guid SolutionId { get; set; }
    public int Id { get; set; }
}
