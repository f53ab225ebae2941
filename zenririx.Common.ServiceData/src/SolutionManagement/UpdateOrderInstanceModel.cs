/*
 * Identifies an order instance by solution Guid and Id and carries a customer email.
 */
using System;

namespace zenririx.Common.ServiceData.SolutionManagement;

public class UpdateOrderInstanceModel
{
    public Guid SolutionId { get; set; }
    public int Id { get; set; }
    public string CustomerEmail { get; set; }
}
