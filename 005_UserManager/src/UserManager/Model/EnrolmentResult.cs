/*
 * Gathers the outcome of each enrolment attempt and turns them into one overall status and one
 * list of messages to show. Each EnrolmentResult starts as Failed with no messages. Its Set
 * methods overwrite the status but append to the messages, so the last call decides the status
 * while messages pile up. EnrolmentResults holds those results plus its own errors, and any error
 * forces Failed and replaces every other message. Status and Messages are worked out again on each
 * read, and Messages depends on Status, so results, errors and IdentifiedPerson should be set
 * before reading.
 */
namespace UserManager.Model
{
    public class EnrolmentResult
    {
        /// <summary>
        /// Starting at Failed means a result that is never marked reports failure.
        /// </summary>
        public EnrolmentResultStatus Status { get; private set; } = EnrolmentResultStatus.Failed;
        public List<string> Messages { get; private init; } = new List<string>();

        public EnrolmentResult()
        {
        }

        /// <summary>
        /// Messages added by an earlier SetFailure stay in the list even though the status flips to
        /// Succeeded.
        /// </summary>
        public void SetSuccess(string Msg)
        {
            Status = EnrolmentResultStatus.Succeeded;
            Messages.Add(Msg);
        }
        public void SetSuccesses(List<string> Msgs)
        {
            Status = EnrolmentResultStatus.Succeeded;
            Messages.AddRange(Msgs);
        }
        
        public void SetFailure(string Msg)
        {
            Status = EnrolmentResultStatus.Failed;
            Messages.Add(Msg);
        }
        public void SetFailures(List<string> Msgs)
        {
            Status = EnrolmentResultStatus.Failed;
            Messages.AddRange(Msgs);
        }

    }


    public class EnrolmentResults : List<EnrolmentResult>
    {
        /// <summary>
        /// Shown in place of per-result messages when the success covers zero or several results,
        /// and as the headline in the mixed case.
        /// </summary>
        private string MultiModeSucceededMessage { get; set;  }
        public PersonPreview IdentifiedPerson { get; set; } = null;
        private List<string> Errors { get; init; } = new List<string>();
        

        public EnrolmentResults(string multiModeSucceededMsg)
        {
            MultiModeSucceededMessage = multiModeSucceededMsg;
        }

        public void AddResult(EnrolmentResult Result)
        {
            // Null results are skipped, so Count and the status tally only ever see real results.
            if(Result != null)
            {
                Add(Result);
            }
        }
        public void AddError(string Err)
        {
            Errors.Add(Err);
        }
        public void AddErrors(List<string> Errs)
        {
            Errors.AddRange(Errs);
        }

        public EnrolmentResultStatus Status
        {
            get
            {

                // Errors take priority over results: even if every result succeeded, one error
                // makes the whole set Failed.
                if (Errors.Count > 0)
                {
                    return EnrolmentResultStatus.Failed;
                }

                int iSucceeded = 0;
                int iFailed = 0;

                foreach (EnrolmentResult result in this)
                {
                    if (result.Status == EnrolmentResultStatus.Succeeded)
                    {
                        iSucceeded += 1;
                    }
                    else
                    {
                        iFailed += 1;
                    }
                }

                // Worked cases: no results gives Succeeded, 3 succeeded and 0 failed gives
                // Succeeded, 0 succeeded and 2 failed gives Failed, and 2 succeeded and 1 failed
                // gives SucceededWithWarnings.
                if (iSucceeded == 0 && iFailed == 0)
                {
                    return EnrolmentResultStatus.Succeeded;
                }
                else if (iFailed == 0)
                {
                    return EnrolmentResultStatus.Succeeded;
                }
                else if (iSucceeded == 0)
                {
                    return EnrolmentResultStatus.Failed;
                }
                else
                {
                    return EnrolmentResultStatus.SucceededWithWarnings;
                }
            }
        }


        public List<string> Messages
        {
            get
            {
                List<string> msgs = new List<string>();

                if (Errors.Count > 0)
                {
                    msgs.AddRange(Errors);
                }
                else
                {
                    switch (Status)
                    {
                        case EnrolmentResultStatus.Succeeded:
                            // A single result shows its own messages. Zero results or several
                            // results fall through to the multi-mode message.
                            if (Count == 1)
                            {
                                msgs.AddRange(this[0].Messages);
                            }
                            else
                            {
                                msgs.Add(MultiModeSucceededMessage);
                            }

                            if(IdentifiedPerson != null)
                            {
                                msgs.Add("");
                                // The person line is placed after a blank separator. It is built
                                // from the display name of the person type, looked up by its id,
                                // and the person's name.
                                msgs.Add(LiveRegisterDb.Server.PersonTypes.ById(IdentifiedPerson.PersonType).ProperName + ": " + IdentifiedPerson.DisplayName);
                            }
                            break;
                        case EnrolmentResultStatus.SucceededWithWarnings:

                            msgs.Add(MultiModeSucceededMessage);
                            msgs.Add("WITH WARNINGS");
                            msgs.Add("");

                            if (IdentifiedPerson != null)
                            {
                                msgs.Add(LiveRegisterDb.Server.PersonTypes.ById(IdentifiedPerson.PersonType).ProperName + ": " + IdentifiedPerson.DisplayName);
                                msgs.Add("");
                            }

                            // Only results that did not succeed add their messages here, so the
                            // messages from successful results are left out of the warnings view.
                            foreach (EnrolmentResult result in this)
                            {
                                if (result.Status != EnrolmentResultStatus.Succeeded)
                                {
                                    msgs.AddRange(result.Messages);
                                }
                            }
                            break;
                        case EnrolmentResultStatus.Failed:
                            // Reaching Failed here, with no errors, means every result failed, so
                            // the messages from all of them are listed.
                            foreach (EnrolmentResult result in this)
                            {
                                msgs.AddRange(result.Messages);
                            }
                            break;
                    }
                }
                return msgs;
            }
        }

    }
}
