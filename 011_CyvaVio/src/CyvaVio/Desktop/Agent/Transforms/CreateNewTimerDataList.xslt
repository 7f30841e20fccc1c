<?xml version="1.0" encoding="utf-8"?>
<!-- The service's list of timers (Timers/Timer) to a CreateNewTimerDataList: the fields each timer
     has are copied, in its order. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:template match="/">
    <CreateNewTimerDataList>
      <CreateNewTimerData>
        <xsl:for-each select="/*/Timer">
          <CreateNewTimerData>
            <xsl:copy-of select="*[self::Action | self::MatterId | self::Message | self::ClientId | self::ActivityId | self::TaskId | self::PhaseId | self::TimerId | self::ElapsedDuration | self::OverriddenDuration | self::Paused | self::RecordedDate | self::StartDateTime | self::EndDateTime | self::Narrative | self::Note | self::IsNonBillable | self::OverriddenRate | self::RateBillingType]"/>
          </CreateNewTimerData>
        </xsl:for-each>
      </CreateNewTimerData>
    </CreateNewTimerDataList>
  </xsl:template>
</xsl:stylesheet>
