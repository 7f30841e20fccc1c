<?xml version="1.0" encoding="utf-8"?>
<!-- One timer as the service answers it (Timer, or an error carrying Message) to a
     CreateNewTimerData: the fields it has are copied, in its order. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:template match="/">
    <CreateNewTimerData>
      <xsl:copy-of select="/*/*[self::Action | self::MatterId | self::Message | self::ClientId | self::ActivityId | self::TaskId | self::PhaseId | self::TimerId | self::ElapsedDuration | self::OverriddenDuration | self::Paused | self::RecordedDate | self::StartDateTime | self::EndDateTime | self::Narrative | self::Note | self::IsNonBillable | self::OverriddenRate | self::RateBillingType]"/>
    </CreateNewTimerData>
  </xsl:template>
</xsl:stylesheet>
