<?xml version="1.0" encoding="utf-8"?>
<!-- The rate the service looked up (Rate) to a BillingRateData. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:template match="/">
    <BillingRateData>
      <StatusCode><xsl:value-of select="/*/StatusCode"/></StatusCode>
      <Rate><xsl:value-of select="/*/Rate"/></Rate>
      <xsl:if test="/*/RateBillingType">
        <RateBillingType><xsl:value-of select="/*/RateBillingType"/></RateBillingType>
      </xsl:if>
      <Type><xsl:value-of select="/*/Type"/></Type>
      <OverrideEnabled><xsl:value-of select="/*/OverrideEnabled"/></OverrideEnabled>
      <AllowNonBillableSelection><xsl:value-of select="/*/AllowNonBillableSelection"/></AllowNonBillableSelection>
    </BillingRateData>
  </xsl:template>
</xsl:stylesheet>
