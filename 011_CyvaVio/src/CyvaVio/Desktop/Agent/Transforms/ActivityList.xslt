<?xml version="1.0" encoding="utf-8"?>
<!-- The service's list of time and billing activities (Activities/Activity) to an ActivityList.
     A missing or empty rate is left out (no rate). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:template match="/">
    <ActivityList>
      <Activities>
        <xsl:for-each select="/*/Activity">
          <Activity>
            <Id><xsl:value-of select="Id"/></Id>
            <Code><xsl:value-of select="Code"/></Code>
            <Label><xsl:value-of select="Label"/></Label>
            <IsActive><xsl:value-of select="translate(normalize-space(IsActive), 'TRUEFALS', 'truefals') = 'true'"/></IsActive>
            <xsl:if test="normalize-space(Rate) != ''">
              <Rate><xsl:value-of select="normalize-space(Rate)"/></Rate>
            </xsl:if>
            <BillingType><xsl:value-of select="BillingType"/></BillingType>
            <ActivityTypeDescription><xsl:value-of select="ActivityTypeDescription"/></ActivityTypeDescription>
          </Activity>
        </xsl:for-each>
      </Activities>
    </ActivityList>
  </xsl:template>
</xsl:stylesheet>
