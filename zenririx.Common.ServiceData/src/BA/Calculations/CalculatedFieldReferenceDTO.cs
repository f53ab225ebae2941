/*
 * Points to one calculated field by its solution, calculation type and numeric id, with the
 * CalculationType enum taken from the Calculations namespace.
 */
namespace zenririx.Common.ServiceData.BA.Calculations
{
    using System;
    using zenririx.Common.ServiceData.Calculations;

    public class CalculatedFieldReferenceDTO
    {
        Guid solutionId;
        CalculationType calculationType;
        /// <summary>
        /// Starts at 0, like the enum and the Guid at their defaults, so an unset reference still
        /// reads as values; nothing here checks them.
        /// </summary>
        int id;

        public CalculatedFieldReferenceDTO()
        {
            
        }

        public Guid SolutionId
        {
            get
            {
                return this.solutionId ;
            }

            set
            {
                this.solutionId = value;
            }
        }

        public CalculationType CalculationType
        {
            get
            {
                return this.calculationType ;
            }

            set
            {
                this.calculationType = value;
            }
        }

        public int Id
        {
            get
            {
                return this.id ;
            }

            set
            {
                this.id = value;
            }
        }
    }
}
