/*
 * Holds enrolled fingerprint template records and a consent-gated collection of them.
 * FPrintTemplates takes consent at construction, drops additions while consent is false, and
 * empties itself when consent is withdrawn. Its enrolment date and digit are read from the first
 * template only.
 */
using System;
using System.Collections.Generic;

namespace UserManager.Model
{
    public class FPrintTemplate : ModelBase
    {
        public string TypeCode { get; init; }

        public int TypeId { get; init; }

        public int Digit { get; init; }

        public DateTime EnrolledOn { get; init; }

        public int Size { get; init; }

        public byte[] Template { get; init; }

        public int Quality { get; set; }

        public int MinutiaCount { get; set; }

        public int Score { get; set; }

        public int PersonId { get; set; }

        public string PersonType { get; set; } = "";

        public FPrintTemplate(string typeCode, int typeId, int digit, DateTime enrolledOn, int size, byte[] template)
        {
            TypeCode = typeCode;
            TypeId = typeId;
            Digit = digit;
            EnrolledOn = enrolledOn;
            Size = size;
            Template = template;
        }

        /// <summary>
        /// Leaves the digit as -1 and stamps the enrolment time with the local current time.
        /// </summary>
        public FPrintTemplate(string typeCode, int typeId, int size, byte[] template) : this(typeCode, typeId, -1, DateTime.Now, size, template)
        { }

        /// <summary>
        /// Sets TypeId to 0; the person fields are assigned after the chained constructor has run.
        /// </summary>
        public FPrintTemplate(int personId, string personType, string typeCode, int digit, DateTime enrolledOn, int size, byte[] template) : this(typeCode, 0, digit, enrolledOn, size, template)
        {
            PersonId = personId;
            PersonType = personType;
        }
    }

    public class FPrintTemplates : List<FPrintTemplate>
    {
        public bool BioConsent { get; private set; }
        
        public bool IsEnrolled { get { return this.Count > 0; } }

        /// <summary>
        /// Taken from the first template only; DateTime.MinValue when the list is empty.
        /// </summary>
        public DateTime EnrolledOn
        {
            get
            {
                if (!IsEnrolled)
                    return DateTime.MinValue;

                return this[0].EnrolledOn;
            }
        }

        /// <summary>
        /// Taken from the first template only; -1 when the list is empty.
        /// </summary>
        public int Digit
        {
            get
            {
                if (!IsEnrolled)
                    return -1;

                return this[0].Digit;
            }
        }

        public FPrintTemplates(bool bioConsent)
        {
            BioConsent = bioConsent;
        }

        /// <summary>
        /// Withdrawing consent clears every stored template; granting it again restores nothing.
        /// </summary>
        public void ChangeConsent(bool consented)
        {
            BioConsent = consented;

            if (!BioConsent)
                Clear();
        }

        /// <summary>
        /// Hides List.Add rather than overriding it, so calls made through a
        /// List&lt;FPrintTemplate&gt; reference, or via AddRange or Insert, skip this consent
        /// check. Without consent the item is discarded silently.
        /// </summary>
        new public void Add(FPrintTemplate item)
        {
            if (BioConsent)
                base.Add(item);
        }
    }
}
