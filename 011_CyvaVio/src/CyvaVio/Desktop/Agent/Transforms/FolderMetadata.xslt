<?xml version="1.0" encoding="utf-8"?>
<!-- A WebDAV multistatus (PROPFIND answer) to a ResourceSet. The extension object
     urn:PAJabber:Extensions (ADCProductConnection.MetadataTransformHelper) maps each href to the
     collection's resource paths, names and item types. Every property the service sent (but the
     resource type) goes into the resource's Properties under its local name. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:D="DAV:"
                xmlns:ext="urn:PAJabber:Extensions" exclude-result-prefixes="D ext">
  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:template match="/">
    <ResourceSet>
      <Expires><xsl:value-of select="ext:GetRequestExpiration()"/></Expires>
      <Resources>
        <xsl:apply-templates select="D:multistatus/D:response"/>
      </Resources>
    </ResourceSet>
  </xsl:template>

  <xsl:template match="D:response">
    <xsl:variable name="href" select="normalize-space(D:href)"/>
    <xsl:variable name="prop" select="D:propstat[contains(D:status, ' 2')]/D:prop"/>
    <xsl:variable name="isCollection" select="boolean($prop/D:resourcetype/D:collection)"/>
    <xsl:variable name="name" select="string($prop/D:displayname)"/>
    <xsl:variable name="itemid" select="string($prop/*[local-name() = 'itemid'])"/>
    <Resource>
      <CollectionID><xsl:value-of select="ext:GetCollectionID($href)"/></CollectionID>
      <Path><xsl:value-of select="ext:GetPath($href)"/></Path>
      <RawUrl><xsl:value-of select="$href"/></RawUrl>
      <ParentPath><xsl:value-of select="ext:GetParentUri($href)"/></ParentPath>
      <IsCollection><xsl:value-of select="$isCollection"/></IsCollection>
      <DisplayName><xsl:value-of select="ext:GetDisplayName($name, $itemid)"/></DisplayName>
      <Type><xsl:value-of select="ext:MetadataTypeFromPath($name, $isCollection, string($prop/*[local-name() = 'itemtype']))"/></Type>
      <Properties>
        <xsl:for-each select="$prop/*[not(self::D:resourcetype)]">
          <xsl:element name="{local-name()}"><xsl:value-of select="."/></xsl:element>
        </xsl:for-each>
      </Properties>
      <ParentUri><xsl:value-of select="ext:GetParentUri($href)"/></ParentUri>
      <Uri><xsl:value-of select="ext:GetUri($href)"/></Uri>
    </Resource>
  </xsl:template>
</xsl:stylesheet>
